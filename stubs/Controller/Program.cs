/*
 * Stand-in for the boiler controller ("sterownik"), a device that these machines lack, written
 * from what norriNia sends and reads. It answers the controller's frames on three lines:
 *   http=PORT    HTTP on 127.0.0.1 with Basic authorization: GET /?com=<hex frame> answers the
 *                reply frame as [b,b,...]; GET, PUT and DELETE of a path serve, store and remove
 *                that file of the card.
 *   socket=PORT  raw frames on 127.0.0.1 (dalleMexCommSocket).
 *   serial=PATH  its end of a pty pair made by socat; after CMD_CFG_RESET_NOACK it is the
 *                bootloader that cFlash drives, and writes the image it gets to FLASH.BIN.
 * PORT 0 takes a free port. Settings are key=value arguments, or lines of the file config=FILE;
 * when all lines are open it prints "ready" with the ports it took.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Controller
{
    class Program
    {
        static Dictionary<string, string> cfg = new Dictionary<string, string>
        {
            { "user", "admin" }, { "pass", "admin" }, { "card", "card" },
            { "version", "1.0.0.0" }, { "appname", "Sterownik" }, { "compiledate", "2026-01-01 12:00:00" },
            { "versionpc", "1.0.0.0" }, { "versionwww", "1.0.0.0" }, { "privileges", "2" },
            { "disksize", "1073741824" }, { "sensors", "45.5,21.5,-3.0,50.0,40.0,30.0,60.0,120.0" },
            { "pagesize", "256" }
        };
        static Sterownik sterownik;

        static void Main(string[] args)
        {
            foreach (string arg in args)
                Set(arg);
            if (cfg.ContainsKey("config"))
                foreach (string line in File.ReadAllLines(cfg["config"]))
                    if (line.Contains("=")) Set(line);
            sterownik = new Sterownik(cfg);

            string ready = "ready";
            if (cfg.ContainsKey("http"))
                ready += " http=" + Listen(cfg["http"], Http);
            if (cfg.ContainsKey("socket"))
                ready += " socket=" + Listen(cfg["socket"], Socket);
            if (cfg.ContainsKey("serial"))
            {
                // One stream reads and another writes: a FileStream's buffer is not safe for a
                // reader and a writer at once.
                serial = new FileStream(cfg["serial"], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                new Thread(Serial).Start(new FileStream(cfg["serial"], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1));
            }
            Console.WriteLine(ready);
        }

        static void Set(string arg)
        {
            int i = arg.IndexOf('=');
            cfg[arg.Substring(0, i).Trim()] = arg.Substring(i + 1).Trim();
        }

        static int Listen(string port, Action<TcpClient> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        try { serve(client); }
                        catch (IOException) { }
                        finally { client.Close(); }
                    }) { IsBackground = true }.Start();
                }
            }).Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Raw frames: each whole frame that comes is answered at once.
        /// </summary>
        static void Socket(TcpClient client)
        {
            NetworkStream s = client.GetStream();
            List<byte> buf = new List<byte>();
            byte[] rx = new byte[4096];
            int n;
            while ((n = s.Read(rx, 0, rx.Length)) > 0)
            {
                for (int i = 0; i < n; i++) buf.Add(rx[i]);
                int len;
                while (buf.Count > 0 && (len = Sterownik.FrameLength(buf)) > 0)
                {
                    byte[] reply = sterownik.Handle(buf.GetRange(0, len).ToArray());
                    buf.RemoveRange(0, len);
                    s.Write(reply, 0, reply.Length);
                }
            }
        }

        static void Http(TcpClient client)
        {
            NetworkStream s = client.GetStream();
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(cfg["user"] + ":" + cfg["pass"]));
            while (true)
            {
                string head = ReadHead(s);
                if (head == null) return;
                string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                string[] request = lines[0].Split(' ');
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 1; i < lines.Length; i++)
                {
                    int c = lines[i].IndexOf(':');
                    if (c > 0) headers[lines[i].Substring(0, c).Trim()] = lines[i].Substring(c + 1).Trim();
                }
                string value;
                byte[] body = new byte[headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0];
                for (int read = 0, n; read < body.Length; read += n)
                    if ((n = s.Read(body, read, body.Length - read)) == 0) return;
                bool keepAlive = headers.TryGetValue("Connection", out value) && value.Equals("keep-alive", StringComparison.OrdinalIgnoreCase);

                if (!headers.TryGetValue("Authorization", out value) || value != expected)
                    Respond(s, "401 Unauthorized", "WWW-Authenticate: Basic realm=\"sterownik\"\r\n", new byte[0], keepAlive);
                else if (request[0] == "GET" && request[1].StartsWith("/?com="))
                {
                    string hex = request[1].Substring(6);
                    byte[] frame = new byte[hex.Length / 2];
                    for (int i = 0; i < frame.Length; i++)
                        frame[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                    if (Sterownik.FrameLength(frame) != frame.Length || Sterownik.IsResetNoAck(frame))
                        return;
                    Respond(s, "200 OK", "", Encoding.ASCII.GetBytes("[" + string.Join(",", sterownik.Handle(frame)) + "]"), keepAlive);
                }
                else
                {
                    string plik = sterownik.CardFile(Uri.UnescapeDataString(request[1]));
                    bool jest = File.Exists(plik);
                    if (request[0] == "PUT")
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(plik));
                        File.WriteAllBytes(plik, body);
                        Respond(s, "201 Created", "", new byte[0], keepAlive);
                    }
                    else if (!jest)
                        Respond(s, "404 Not Found", "", new byte[0], keepAlive);
                    else if (request[0] == "DELETE")
                    {
                        File.Delete(plik);
                        Respond(s, "204 No Content", "", new byte[0], keepAlive);
                    }
                    else
                        Respond(s, "200 OK", "", File.ReadAllBytes(plik), keepAlive);
                }
                if (!keepAlive) return;
            }
        }

        static string ReadHead(NetworkStream s)
        {
            List<byte> head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                int b = s.ReadByte();
                if (b < 0) return null;
                head.Add((byte)b);
            }
            return Encoding.UTF8.GetString(head.ToArray());
        }

        /// <summary>
        /// The whole answer goes out in one write: the program reads only what has come.
        /// </summary>
        static void Respond(NetworkStream s, string status, string headers, byte[] body, bool keepAlive)
        {
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nServer: sterownik\r\n" + headers
                + "Content-Length: " + body.Length + "\r\nConnection: " + (keepAlive ? "keep-alive" : "close") + "\r\n\r\n");
            byte[] all = new byte[head.Length + body.Length];
            head.CopyTo(all, 0);
            body.CopyTo(all, head.Length);
            s.Write(all, 0, all.Length);
        }

        static BlockingCollection<byte> serialRx = new BlockingCollection<byte>();
        static FileStream serial;

        static void Serial(object port)
        {
            FileStream input = (FileStream)port;
            new Thread(() =>
            {
                byte[] rx = new byte[4096];
                int n;
                while ((n = input.Read(rx, 0, rx.Length)) > 0)
                    for (int i = 0; i < n; i++) serialRx.Add(rx[i]);
            }) { IsBackground = true }.Start();

            List<byte> buf = new List<byte>();
            while (true)
            {
                int b = Next(1000);
                if (b < 0) { buf.Clear(); continue; }  // a frame that stopped halfway is dropped
                if (buf.Count == 0 && b != '=') continue;
                buf.Add((byte)b);
                int len = Sterownik.FrameLength(buf);
                if (len == 0) continue;
                byte[] frame = buf.ToArray();
                buf.Clear();
                if (Sterownik.IsResetNoAck(frame))
                    Bootloader();
                else
                    Write(sterownik.Handle(frame));
            }
        }

        static int Next(int timeout)
        {
            byte b;
            return serialRx.TryTake(out b, timeout) ? b : -1;
        }

        static void Write(params byte[] data)
        {
            serial.Write(data, 0, data.Length);
            serial.Flush();
        }

        /// <summary>
        /// The bootloader's side of what cFlash.Tick drives: '>' and '<', its signature (Mega 128,
        /// page pagesize (32 to 512, 256 unless set), boot 2048, flash 131072, EEPROM 4096) and
        /// '*', the page count, then '!' for each page (number, pagesize bytes, their sum; '@' for
        /// a wrong sum) up to 0xFF 0xFF. Five seconds without a byte end it, as does a wrong sum.
        /// </summary>
        static void Bootloader()
        {
            int size = int.Parse(cfg["pagesize"]);
            Write((byte)'>');
            if (Next(5000) != '<') return;
            Write(0x44, (byte)(0x51 + Array.IndexOf(new[] { 32, 64, 128, 256, 0, 512 }, size)), 0x65, 0x70, 0x34, (byte)'*');
            int hi = Next(5000), lo = Next(5000);
            if (hi < 0 || lo < 0) return;
            byte[] obraz = new byte[((hi << 8) | lo) * size];
            while (true)
            {
                Write((byte)'!');
                hi = Next(5000);
                lo = Next(5000);
                if (hi < 0 || lo < 0) return;
                if (hi == 0xFF && lo == 0xFF) break;
                byte sum = 0;
                byte[] page = new byte[size];
                for (int i = 0; i < page.Length; i++)
                {
                    int b = Next(5000);
                    if (b < 0) return;
                    page[i] = (byte)b;
                    sum += page[i];
                }
                int page_nr = (hi << 8) | lo;
                if (Next(5000) != sum || (page_nr + 1) * size > obraz.Length)
                {
                    Write((byte)'@');
                    return;
                }
                page.CopyTo(obraz, page_nr * size);
                // Each page is in the flash before its '!' goes out, as the device's would be.
                File.WriteAllBytes(sterownik.CardFile("FLASH.BIN"), obraz);
            }
        }
    }
}
