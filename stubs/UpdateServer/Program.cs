/*
 * Stand-in for the update server (go.updates.example), which can't be had here. On a loopback
 * port it serves GET /link/<hash>/<anything> with the file named <hash> in its folder, and 404
 * when there is none. It also takes the absolute URL that a client sends to a proxy, so the
 * program keeps its address and reaches it through http_proxy (with no_proxy for 127.0.0.1).
 * Arguments: port=PORT (0 takes a free one) folder=FOLDER. It prints "ready" and its port.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    class Program
    {
        static void Main(string[] args)
        {
            string folder = "updates";
            int port = 0;
            foreach (string arg in args)
            {
                if (arg.StartsWith("port=")) port = int.Parse(arg.Substring(5));
                if (arg.StartsWith("folder=")) folder = arg.Substring(7);
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Console.WriteLine("ready update=" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, folder)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client, string folder)
        {
            using (client)
            {
                NetworkStream s = client.GetStream();
                StreamReader reader = new StreamReader(s, Encoding.ASCII);
                string request = reader.ReadLine();
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                if (request == null) return;

                // "GET http://go.updates.example/link/<hash>/auto_1.0 HTTP/1.1" or "GET /link/..."
                string path = request.Split(' ')[1];
                if (path.StartsWith("http://")) path = path.Substring(path.IndexOf('/', 7));
                string[] parts = path.Split('/');
                string file = parts.Length > 2 && parts[1] == "link" && parts[2] == Path.GetFileName(parts[2]) ? Path.Combine(folder, parts[2]) : null;
                byte[] body = file != null && File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                string status = file != null && File.Exists(file) ? "200 OK" : "404 Not Found";
                // As a proxy it says so in Proxy-Connection too, the header that a client asking a
                // proxy reads; otherwise it keeps the closed connection for its next request.
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/octet-stream\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
                s.Write(head, 0, head.Length);
                s.Write(body, 0, body.Length);
            }
        }
    }
}
