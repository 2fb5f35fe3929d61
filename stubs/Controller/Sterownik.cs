/*
 * The state of the controller's stand-in and its answers to frames. It keeps a value for every
 * standard parameter, its own clock and its memory card (one folder), and answers each command
 * from that state: a reply frame ('=') or a NAK frame ('!') with one error code.
 * The parameter codes and their data types come from norriNia's command catalogue, so a
 * parameter starts as the data of a new value of its type and a write that its type refuses is
 * answered with ERR_WRONG_DATA.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using norriNia.Command;

namespace Controller
{
    class Nak : Exception
    {
        public readonly byte Code;

        public Nak(byte Code)
        {
            this.Code = Code;
        }
    }

    class Sterownik
    {
        public const byte ERR_BAD_CMD = 1, ERR_SET_DATE = 5, ERR_DISK_ERR = 6, ERR_WRONG_DATA = 8;

        private readonly Dictionary<string, string> cfg;
        private readonly Dictionary<byte, byte[]> parametry = new Dictionary<byte, byte[]>();
        private TimeSpan przesuniecieZegara = TimeSpan.Zero;
        public readonly string Karta;

        public Sterownik(Dictionary<string, string> cfg)
        {
            this.cfg = cfg;
            Karta = Path.GetFullPath(cfg["card"]);
            Directory.CreateDirectory(Karta);
            for (int code = 0; code <= 0xFF; code++)
            {
                cCommand cmd = cCommand.GetCmd(1, 0, (byte)code);
                if (cmd != null)
                    parametry[(byte)code] = cmd.RcvData.ToData();
            }
        }

        private DateTime Zegar
        {
            get { return DateTime.Now + przesuniecieZegara; }
        }

        /// <summary>
        /// Total length of the frame that starts the buffer, or 0 while it is not whole.
        /// </summary>
        public static int FrameLength(IList<byte> buf)
        {
            if (buf.Count < 7)
                return 0;
            int len = buf[1] | (buf[2] << 8);
            return buf.Count >= len + 7 ? len + 7 : 0;
        }

        public static byte[] Frame(byte start, byte c1, byte c2, byte c3, byte[] data)
        {
            byte[] f = new byte[data.Length + 7];
            f[0] = start;
            f[1] = (byte)data.Length;
            f[2] = (byte)(data.Length >> 8);
            f[3] = c1;
            f[4] = c2;
            f[5] = c3;
            Array.Copy(data, 0, f, 6, data.Length);
            for (int i = 0; i < f.Length - 1; i++)
                f[f.Length - 1] += f[i];
            return f;
        }

        public static bool IsResetNoAck(byte[] frame)
        {
            return frame[3] == 0x05 && frame[4] == 0 && frame[5] == 0;
        }

        /// <summary>
        /// The reply to one whole frame; a wrong start or sum is refused as a bad command.
        /// </summary>
        public byte[] Handle(byte[] frame)
        {
            byte c1 = frame[3], c2 = frame[4], c3 = frame[5];
            lock (this)
            {
                try
                {
                    byte sum = 0;
                    for (int i = 0; i < frame.Length - 1; i++)
                        sum += frame[i];
                    if (frame[0] != '=' || sum != frame[frame.Length - 1])
                        throw new Nak(ERR_BAD_CMD);
                    byte[] data = new byte[frame.Length - 7];
                    Array.Copy(frame, 6, data, 0, data.Length);
                    return Frame((byte)'=', c1, c2, c3, Answer(c1, c2, c3, data));
                }
                catch (Nak nak)
                {
                    return Frame((byte)'!', c1, c2, c3, new byte[] { nak.Code });
                }
            }
        }

        private byte[] Answer(byte c1, byte c2, byte c3, byte[] data)
        {
            cCommand def = (c1 | c2 | c3) == 0 ? null : cCommand.GetCmd(c1, c2, c3);
            if (def == null)
                throw new Nak(ERR_BAD_CMD);
            try
            {
                def.SndData.FromData(data);
            }
            catch
            {
                throw new Nak(ERR_WRONG_DATA);
            }

            if (c2 == 0 && c1 >= 1 && c1 <= 4 && parametry.ContainsKey(c3))
            {
                if (c1 == 1 || c1 == 3)
                    return parametry[c3];
                parametry[c3] = data;
                return new byte[0];
            }

            switch (def.CommandName)
            {
                case eCommandName.CMD_CFG_VERSION: return Encoding.UTF8.GetBytes(cfg["version"]);
                case eCommandName.CMD_CFG_APP_NAME: return Encoding.UTF8.GetBytes(cfg["appname"]);
                case eCommandName.CMD_CFG_COMPILE_DATE: return Encoding.UTF8.GetBytes(cfg["compiledate"]);
                case eCommandName.CMD_CFG_VERSION_PC: return Encoding.UTF8.GetBytes(cfg["versionpc"]);
                case eCommandName.CMD_CFG_VERSION_WWW: return Encoding.UTF8.GetBytes(cfg["versionwww"]);
                case eCommandName.CMD_CFG_GET_DATE: return Data6(Zegar);
                case eCommandName.CMD_CFG_SET_DATE:
                    DateTime nowy;
                    if (!DateTime.TryParse(string.Format("{0}-{1}-{2} {3}:{4}:{5}", 2000 + data[0], data[1], data[2], data[3], data[4], data[5]), out nowy))
                        throw new Nak(ERR_SET_DATE);
                    przesuniecieZegara = nowy - DateTime.Now;
                    return new byte[0];
                case eCommandName.GetStatus: return Status();
                case eCommandName.GetPrivileges: return BitConverter.GetBytes(short.Parse(cfg["privileges"]));
                case eCommandName.Disk_Status:
                    long zajete = 0;
                    foreach (string f in Directory.GetFiles(Karta, "*", SearchOption.AllDirectories))
                        zajete += new FileInfo(f).Length;
                    long rozmiar = long.Parse(cfg["disksize"]);
                    return Concat(BitConverter.GetBytes((uint)(rozmiar - zajete)), BitConverter.GetBytes((uint)rozmiar));
                case eCommandName.Disk_GetFileInfo:
                    {
                        FileInfo fi = new FileInfo(CardFile(Name(data, 0)));
                        if (!fi.Exists) throw new Nak(ERR_DISK_ERR);
                        DateTime t = fi.LastWriteTime;
                        ushort fatDate = (ushort)(((t.Year - 1980) << 9) | (t.Month << 5) | t.Day);
                        ushort fatTime = (ushort)((t.Hour << 11) | (t.Minute << 5) | (t.Second / 2));
                        byte atrybut = (byte)(fi.IsReadOnly ? 0x21 : 0x20);
                        return Concat(BitConverter.GetBytes((uint)fi.Length), BitConverter.GetBytes(fatDate), BitConverter.GetBytes(fatTime), new byte[] { atrybut });
                    }
                case eCommandName.Disk_GetFileCRC:
                    {
                        byte crc = 0;
                        foreach (byte b in ReadCard(Name(data, 0)))
                            crc += b;
                        return new byte[] { crc };
                    }
                case eCommandName.Disk_GetFile:
                    {
                        byte[] plik = ReadCard(Name(data, 6));
                        long index = Math.Min(BitConverter.ToUInt32(data, 0), plik.Length);
                        byte[] ret = new byte[Math.Min(BitConverter.ToUInt16(data, 4), plik.Length - index)];
                        Array.Copy(plik, index, ret, 0, ret.Length);
                        return ret;
                    }
                case eCommandName.Disk_Format:
                    if (data.Length != 2 || data[0] != 0xAA || data[1] != 0x55)
                        throw new Nak(ERR_WRONG_DATA);
                    foreach (string d in Directory.GetDirectories(Karta))
                        Directory.Delete(d, true);
                    foreach (string f in Directory.GetFiles(Karta))
                        File.Delete(f);
                    return new byte[0];
            }
            // Every other system command is acknowledged.
            return new byte[0];
        }

        private static byte[] Data6(DateTime t)
        {
            return new byte[] { (byte)(t.Year - 2000), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
        }

        private static byte[] Concat(params byte[][] parts)
        {
            List<byte> ret = new List<byte>();
            foreach (byte[] p in parts)
                ret.AddRange(p);
            return ret.ToArray();
        }

        private static string Name(byte[] data, int index)
        {
            int end = Array.IndexOf(data, (byte)0, index);
            return Encoding.UTF8.GetString(data, index, (end < 0 ? data.Length : end) - index);
        }

        /// <summary>
        /// A path on the card ("/www/www.xml") as a file in the card's folder.
        /// </summary>
        public string CardFile(string name)
        {
            return Path.Combine(Karta, name.Replace('\\', '/').TrimStart('/'));
        }

        private byte[] ReadCard(string name)
        {
            string plik = CardFile(name);
            if (!File.Exists(plik))
                throw new Nak(ERR_DISK_ERR);
            return File.ReadAllBytes(plik);
        }

        /// <summary>
        /// The status block that data_Status reads: sensor states and readings, outputs, work
        /// modes and set temperatures from the parameters, the clock, and the day or night hour
        /// of the weekly programmes.
        /// </summary>
        private byte[] Status()
        {
            byte[] s = new byte[76];
            string[] czujniki = cfg["sensors"].Split(',');
            for (int i = 0; i < 8; i++)
            {
                double t;
                bool jest = double.TryParse(czujniki[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out t);
                s[i] = (byte)(jest ? 0 : 1);
                Array.Copy(BitConverter.GetBytes((short)(jest ? t * 10 : 0)), 0, s, 8 + i * 2, 2);
            }
            DateTime zegar = Zegar;
            int godzina = ((int)zegar.DayOfWeek + 6) % 7 * 24 + zegar.Hour;
            s[26] = parametry[0x33][0];
            s[27] = parametry[0x32][0];
            s[28] = parametry[0x10][0];
            s[29] = parametry[0x28][0];
            s[30] = parametry[0x11][0];
            s[31] = parametry[0x08][0];
            s[34] = parametry[0x13][0];
            s[35] = (byte)short.Parse(cfg["privileges"]);
            Array.Copy(Data6(zegar), 0, s, 36, 6);
            s[45] = parametry[0x4E][0];
            s[46] = parametry[0x18][godzina];
            Array.Copy(parametry[0x20], 0, s, 47, 2);
            Array.Copy(parametry[0x21], 0, s, 49, 2);
            s[51] = parametry[0x29][0];
            s[52] = parametry[0x1D][0];
            s[65] = s[66] = s[67] = s[68] = s[69] = 0xFF;
            Array.Copy(parametry[0x54], 0, s, 70, 2);
            Array.Copy(parametry[0x55], 0, s, 72, 2);
            s[74] = parametry[0x53][godzina];
            return s;
        }
    }
}
