using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace norriNia.Comm
{
    /// <summary>
    /// Klasa implementuje klienta komunikujacego za pomocÀ protoko“u HTTP
    /// </summary>
    public class dalleMexCommHTTP : dalleMexCommInterface
    {
        private String host = "127.0.0.1";
        private int port = 80;

        private TcpClient tcpClient = null;
        private NetworkStream netStream = null;
        private bool _IsConnected = false;
        private dalleMex.cStatistics _Statistics = new dalleMex.cStatistics();

        List<byte> Data = new List<byte>();
        private bool _CloseConnect = false;
        public dalleMexCommHTTP() { }

        public void Connect()
        {
            // Roz≥πczenie poprzedniego po≥πczania
            _Disconnect();

            // Utworzenie gniazda
            tcpClient = new TcpClient();
            
            // ñCzekanieî na up≥yw timeout'a 
            IAsyncResult result = tcpClient.BeginConnect(host, port, null, null);

            bool success = result.AsyncWaitHandle.WaitOne(2000, true);

            if (!success)
            {
                _IsConnected = false;
                tcpClient.Close();
                tcpClient = null;
                throw new Exception("Brak połaczenia ze sterownikiem: "+host+":"+port);
            }

            tcpClient.EndConnect(result);
            netStream = tcpClient.GetStream();
            _IsConnected = true;
            _CloseConnect = false;
        }

        void connection(IAsyncResult result)
        {
            //  ObíOuga zakoÒczenia zadania asynchronicznego - przywrÛcenie normalnego poziomu obsfugi
            //  ewentualne b≥Ídy generowane b?dπ podczas wywo? EndConect
            try
            {
                TcpClient t = (TcpClient)result.AsyncState;
                t.EndConnect(result);
                netStream = t.GetStream();
                _IsConnected = true;
                _CloseConnect = false;
            }
            catch
            {
                _IsConnected = false;
                tcpClient.Close();
                tcpClient = null;
            }
        }

        public void Disconnect()
        {
            _Disconnect();
            _IsConnected = false;
        }
        private void _Disconnect()
        {
            if (netStream != null)
            {
                netStream.Close();
                netStream.Dispose();
                netStream = null;
            }

            if (tcpClient != null)
            {
                tcpClient.Close();
                tcpClient = null;
            }
        }

        public int SetNumberOfWaitingFrames
        {
            set
            {
                _SendAndDisconnect = value == 0;
            }
        }

        bool _SendAndDisconnect = true;
        public void Send(byte[] Data)
        {
            Send(Data, 0, Data.Length);
        }

        public void Send(byte[] Data, int Index, int Length)
        {
            // Za ka?ÒdΩ ramkπ rÛwnieø trzeba od nowa siÍ po≥πczyÊ
            if (_CloseConnect == true)
            {
                Connect();
            }

            // Uk?ad nie by≥ po≥πczony, wiÍc zrÛb to teraz
            if (!IsConnected)
            {
                Connect();
            }

            // Sprawdü czy jest po≥πczony aby wys?aÊ dane
            if (IsConnected)
            {
                // GET /?com=3d070200 HTTP/1.1

                string request = "GET /?com="+BitConverter.ToString(Data, Index, Length).Replace("-", "").ToLower()+" HTTP/1.1\r\n";
                request += "Authorization: Basic " + Static.mainConfig.Connection.ETHUserPassToBase64 + "\r\n";
                if (_SendAndDisconnect)
                {
                    request += "Connection: close\r\n";
                    _CloseConnect = true;
                }
                else
                {
                    request += "User-Agent: dalleMex.pl Software\r\n";
                    request += "Connection: keep-alive\r\n";
                    _CloseConnect = false;
                }
                request += "\r\n";
                byte[] frame = System.Text.Encoding.UTF8.GetBytes(request);

                try
                {
                    // Wys?anie
                    if (netStream.CanWrite)
                    {
                        netStream.Write(frame, 0, frame.Length);
                        _Statistics.FramesSend++;
                        _Statistics.BytesSend(frame.Length);
                    }
                }
                catch
                {
                    Disconnect();
                }
            }
        }

        public byte[] GetRxBuffor()
        {
            // Odczytuj kolejne bajty z sieci
            byte[] ret = new byte[0];
            if (netStream != null)
            {
                if (netStream.CanRead)
                {
                    int cnt = 0;
                    while (netStream.DataAvailable)
                    {
                        Data.Add((byte)netStream.ReadByte());
                        cnt++;
                    }
                    _Statistics.BytesRcv(cnt);

                    // Jespijeúli mamy minio 50 bajtÛw to prÛbujemy je przeanalizowaÊ
                    if (Data.Count > 50)
                    {
                        lock (this)
                        {
                            string str = Encoding.UTF8.GetString(Data.ToArray());
                            if (str.IndexOf("HTTP/1.0 401 Unauthorized") >= 0 || str.IndexOf("HTTP/1.1 401 Unauthorized") >= 0)
                            {
                                return new byte[] { 0x04, 0x00, 0x01 };
                            }
                            int indexStart = str.IndexOf("\r\n\r\n[");
                            int indexEnd = str.IndexOf("]");

                            if (indexStart >= 0 && indexEnd >= 0 && indexStart < indexEnd)
                            {
                                string[] ts = str.Substring(indexStart + 5, indexEnd - indexStart - 5).Split(new char[] { ',' });

                                ret = new byte[ts.Length];
                                for (int a = 0; a < ret.Length; a++)
                                {
                                    byte b;
                                    if (Byte.TryParse(ts[a], out b))
                                    {
                                        ret[a] = b;
                                    }
                                    else
                                    {
                                        ret = new byte[0];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        public byte? GetRxByte()
        {
            if (netStream != null)
            {
                if (netStream.CanRead)
                {
                    if (netStream.DataAvailable)
                    {
                        return (byte)netStream.ReadByte();
                    }
                }
            }
            return null;
        }

        public void BufforClear()
        {
            _Statistics.FramesRcv++;
            Data.Clear();
        }

        public void Flush()
        {

        }

        public bool IsConnected
        {
            get { return _IsConnected; }
        }

        public void LoadCFG(CFG.mainConfig cfg)
        {
            host = cfg.Connection.ETH_Host;
            port = cfg.Connection.ETH_HTTPPort;
        }

        public dalleMex.cStatistics Statistics
        {
            get { return _Statistics; }
        }

        public bool IsFlashing
        {
            get { return false; }
        }

        public string Information
        {
            get { return "HTTP " + host + ":" + port; }
        }

        public int DefaultTimeOut
        {
            get { return 1000; }
        }
    }
}
