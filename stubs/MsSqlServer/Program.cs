/*
 * Stand-in for Microsoft SQL Server, a host program that no registry serves and these machines
 * lack. A loopback TDS listener that speaks as much of the protocol as Mono's SqlClient needs:
 * pre-login without encryption, login, SQL batches, results and errors. Each login opens the
 * database it names on PostgreSQL through ODBC ("PostgreSQL Unicode"), with the login's user and
 * password, and each batch is handed on to it. Rows come back as int, bigint (as int when every
 * value fits, as SQL Server's count(*) is int), float, bit, datetime and nvarchar columns; other
 * statements give their row count, and PostgreSQL's errors come back as errors.
 * SQL Server's own catalog and backups (sysdatabases, sysaltfiles, RESTORE) are not there.
 * Arguments: port=PORT (0 takes a free one) pgserver=HOST pgport=PORT. It prints "ready" and
 * its port.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MsSqlServer
{
    class Program
    {
        const byte PRELOGIN = 0x12, LOGIN7 = 0x10, SQLBATCH = 0x01, REPLY = 0x04;
        const int PacketSize = 4096;
        static string pgServer = "localhost", pgPort = "5432";

        static void Main(string[] args)
        {
            int port = 0;
            foreach (string arg in args)
            {
                string[] kv = arg.Split(new[] { '=' }, 2);
                if (kv[0] == "port") port = int.Parse(kv[1]);
                if (kv[0] == "pgserver") pgServer = kv[1];
                if (kv[0] == "pgport") pgPort = kv[1];
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("ready mssql=" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client.GetStream()).Run()) { IsBackground = true }.Start();
            }
        }

        class Session
        {
            private readonly Stream s;
            private OdbcConnection db;

            public Session(Stream s)
            {
                this.s = s;
            }

            public void Run()
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = Read(out type)) != null)
                    {
                        if (type == PRELOGIN)
                            Send(PreLogin());
                        else if (type == LOGIN7)
                        {
                            if (!Login(message)) return;
                        }
                        else if (type == SQLBATCH)
                            Send(Batch(message));
                    }
                }
                catch (IOException) { }
                finally
                {
                    if (db != null) db.Dispose();
                    s.Dispose();
                }
            }

            /// <summary>
            /// One message: its packets (an 8-byte header, big-endian length) up to the one
            /// marked end of message.
            /// </summary>
            private byte[] Read(out byte type)
            {
                MemoryStream message = new MemoryStream();
                type = 0;
                while (true)
                {
                    byte[] head = ReadExactly(8);
                    if (head == null) return null;
                    type = head[0];
                    byte[] body = ReadExactly(((head[2] << 8) | head[3]) - 8);
                    if (body == null) return null;
                    message.Write(body, 0, body.Length);
                    if ((head[1] & 0x01) != 0) return message.ToArray();
                }
            }

            private byte[] ReadExactly(int n)
            {
                byte[] b = new byte[n];
                for (int read = 0, r; read < n; read += r)
                    if ((r = s.Read(b, read, n - read)) == 0) return null;
                return b;
            }

            private void Send(byte[] message)
            {
                int id = 1;
                for (int at = 0; at < message.Length || at == 0; at += PacketSize - 8, id++)
                {
                    int len = Math.Min(PacketSize - 8, message.Length - at);
                    byte[] packet = new byte[len + 8];
                    packet[0] = REPLY;
                    packet[1] = (byte)(at + len >= message.Length ? 1 : 0);
                    packet[2] = (byte)((len + 8) >> 8);
                    packet[3] = (byte)(len + 8);
                    packet[5] = 0x33;
                    packet[6] = (byte)id;
                    Array.Copy(message, at, packet, 8, len);
                    s.Write(packet, 0, packet.Length);
                    if (len == 0) break;
                }
            }

            /// <summary>
            /// Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off).
            /// </summary>
            private static byte[] PreLogin()
            {
                byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
                Tds t = new Tds();
                int offset = data.Length * 5 + 1;
                for (int i = 0; i < data.Length; i++)
                {
                    t.Byte(i).Byte(offset >> 8).Byte(offset).Byte(data[i].Length >> 8).Byte(data[i].Length);
                    offset += data[i].Length;
                }
                t.Byte(0xFF);
                foreach (byte[] d in data) t.Bytes(d);
                return t.ToArray();
            }

            private static string Text(byte[] m, int at)
            {
                int offset = BitConverter.ToUInt16(m, at), chars = BitConverter.ToUInt16(m, at + 2);
                return Encoding.Unicode.GetString(m, offset, chars * 2);
            }

            private bool Login(byte[] m)
            {
                string user = Text(m, 40), database = Text(m, 68);
                byte[] password = new byte[BitConverter.ToUInt16(m, 46) * 2];
                Array.Copy(m, BitConverter.ToUInt16(m, 44), password, 0, password.Length);
                for (int i = 0; i < password.Length; i++)
                {
                    int b = password[i] ^ 0xA5;
                    password[i] = (byte)((b << 4) | (b >> 4));
                }
                try
                {
                    db = new OdbcConnection("Driver={PostgreSQL Unicode};Server=" + pgServer + ";Port=" + pgPort + ";Database=" + database
                        + ";Uid=" + user + ";Pwd=" + Encoding.Unicode.GetString(password) + ";BoolsAsChar=0;");
                    db.Open();
                }
                catch (OdbcException e)
                {
                    Send(new Tds().Error(18456, e.Message).Done(0x0002, 0).ToArray());
                    return false;
                }
                Tds t = new Tds();
                t.EnvChange(1, Encoding.Unicode.GetBytes(database), true);
                t.EnvChange(4, Encoding.Unicode.GetBytes(PacketSize.ToString()), true);
                t.EnvChange(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, false);
                byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
                t.Byte(0xAD).Short(1 + 4 + 1 + name.Length + 4).Byte(1).Bytes(new byte[] { 0x74, 0, 0, 4 })
                    .Byte(name.Length / 2).Bytes(name).Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
                Send(t.Done(0, 0).ToArray());
                return true;
            }

            /// <summary>
            /// The batch after its ALL_HEADERS, run on PostgreSQL: its rows, or its row count.
            /// </summary>
            private byte[] Batch(byte[] m)
            {
                int headers = BitConverter.ToInt32(m, 0);
                string sql = Encoding.Unicode.GetString(m, headers, m.Length - headers);
                Tds t = new Tds();
                try
                {
                    using (OdbcCommand cmd = new OdbcCommand(sql, db))
                    using (OdbcDataReader r = cmd.ExecuteReader())
                    {
                        if (r.FieldCount == 0)
                            return t.Done(0x0010, Math.Max(0, r.RecordsAffected)).ToArray();
                        List<object[]> rows = new List<object[]>();
                        while (r.Read())
                        {
                            object[] row = new object[r.FieldCount];
                            r.GetValues(row);
                            rows.Add(row);
                        }
                        Column[] columns = new Column[r.FieldCount];
                        for (int c = 0; c < columns.Length; c++)
                            columns[c] = new Column(r.GetName(c), r.GetFieldType(c), rows, c);
                        t.Byte(0x81).Short(columns.Length);
                        foreach (Column c in columns) c.Meta(t);
                        foreach (object[] row in rows)
                        {
                            t.Byte(0xD1);
                            for (int c = 0; c < columns.Length; c++) columns[c].Value(t, row[c]);
                        }
                        return t.Done(0x0010, rows.Count).ToArray();
                    }
                }
                catch (OdbcException e)
                {
                    return new Tds().Error(50000, e.Message).Done(0x0002, 0).ToArray();
                }
            }
        }

        class Column
        {
            private readonly string name;
            private readonly byte type;
            private readonly int size;

            public Column(string name, Type t, List<object[]> rows, int c)
            {
                this.name = name;
                if (t == typeof(short) || t == typeof(int) || t == typeof(long))
                {
                    type = 0x26;
                    size = 4;
                    foreach (object[] row in rows)
                        if (!(row[c] is DBNull) && (Convert.ToInt64(row[c]) > int.MaxValue || Convert.ToInt64(row[c]) < int.MinValue))
                            size = 8;
                }
                else if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) { type = 0x6D; size = 8; }
                else if (t == typeof(bool)) { type = 0x68; size = 1; }
                else if (t == typeof(DateTime)) { type = 0x6F; size = 8; }
                else { type = 0xE7; size = 8000; }
            }

            public void Meta(Tds t)
            {
                t.Int(0).Short(0x0001).Byte(type);
                if (type == 0xE7)
                    t.Short(size).Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                else
                    t.Byte(size);
                t.Byte(name.Length).Bytes(Encoding.Unicode.GetBytes(name));
            }

            public void Value(Tds t, object v)
            {
                if (v is DBNull)
                {
                    if (type == 0xE7) t.Short(0xFFFF); else t.Byte(0);
                    return;
                }
                switch (type)
                {
                    case 0x26:
                        t.Byte(size).Bytes(size == 4 ? BitConverter.GetBytes(Convert.ToInt32(v)) : BitConverter.GetBytes(Convert.ToInt64(v)));
                        break;
                    case 0x6D:
                        t.Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                        break;
                    case 0x68:
                        t.Byte(1).Byte((bool)v ? 1 : 0);
                        break;
                    case 0x6F:
                        DateTime d = (DateTime)v;
                        t.Byte(8).Int((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays).Int((int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    default:
                        string text = v.ToString();
                        byte[] b = Encoding.Unicode.GetBytes(text.Length > 4000 ? text.Substring(0, 4000) : text);
                        t.Short(b.Length).Bytes(b);
                        break;
                }
            }
        }

        /// <summary>Builds a message of TDS tokens; numbers are little-endian.</summary>
        class Tds
        {
            private readonly MemoryStream m = new MemoryStream();

            public Tds Byte(int b) { m.WriteByte((byte)b); return this; }
            public Tds Bytes(byte[] b) { m.Write(b, 0, b.Length); return this; }
            public Tds Short(int v) { return Byte(v).Byte(v >> 8); }
            public Tds Int(int v) { return Bytes(BitConverter.GetBytes(v)); }
            public byte[] ToArray() { return m.ToArray(); }

            public Tds EnvChange(int type, byte[] value, bool text)
            {
                Byte(0xE3).Short(1 + 1 + value.Length + 1).Byte(type).Byte(text ? value.Length / 2 : value.Length).Bytes(value);
                return Byte(0);
            }

            public Tds Error(int number, string message)
            {
                byte[] text = Encoding.Unicode.GetBytes(message);
                Byte(0xAA).Short(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4).Int(number).Byte(1).Byte(16);
                return Short(message.Length).Bytes(text).Byte(0).Byte(0).Int(1);
            }

            public Tds Done(int status, long rows)
            {
                return Byte(0xFD).Short(status).Short(0xC1).Bytes(BitConverter.GetBytes(rows));
            }
        }
    }
}
