/*
 * Sends and receives controller bytes over a TCP connection for the shared comm interface,
 * counting frames and bytes in a statistics object. LoadCFG sets the endpoint, Connect opens it,
 * and Send writes only while IsConnected holds. Received bytes either collect in a list through
 * GetRxBuffor until BufforClear empties it, or are taken one at a time by GetRxByte, which does
 * not touch that list.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO.Ports;
using norriNia.Comm;

namespace norriNia.Comm
{
    public class dalleMexCommSocket : dalleMexCommInterface
    {
        /// <summary>
        /// Endpoint used by Connect and shown by Information. LoadCFG replaces both values, so it
        /// must run before Connect for the next connection to use them.
        /// </summary>
        private string host = "127.0.0.1";
        private int port = 32025;

        /// <summary>
        /// Holds every byte read by GetRxBuffor across calls; only BufforClear empties it.
        /// </summary>
        private List<byte> Data = new List<byte>();

        private TcpClient tcpClient;
        private NetworkStream netStream;

        private dalleMex.cStatistics _Statistics = new dalleMex.cStatistics();

        public void Connect() {
            tcpClient = new TcpClient();

            IAsyncResult ret = tcpClient.BeginConnect(host, port, null, null);

            // WaitOne returns true once the attempt ends, whether it succeeded or failed, so
            // EndConnect is the call that raises a refused connection as an exception. If 500 ms
            // pass with no outcome, the client is closed and set to null, which makes IsConnected
            // false.
            bool success = ret.AsyncWaitHandle.WaitOne(500, true);

            if (!success) {
                tcpClient.Close();
                tcpClient = null;
                throw new Exception("Brak połaczenia ze sterownikiem: " + host + ":" + port);
            }

            tcpClient.EndConnect(ret);
            netStream = tcpClient.GetStream();
        }
        public void Disconnect() {

            if (netStream != null) {
                netStream.Close();
                netStream.Dispose();
            }

            if (tcpClient != null) {
                tcpClient.Close();
            }
        }

        public void Send(byte[] Data) {
            Send(Data, 0, Data.Length);
        }

        /// <summary>
        /// Writes and counts nothing when not connected. Otherwise each call counts as one frame
        /// plus Length bytes.
        /// </summary>
        public void Send(byte[] Data, int Index, int Length) {
            if (IsConnected) {
                netStream.Write(Data, Index, Length);
                _Statistics.FramesSend += 1;
                _Statistics.BytesSend(Length);
            }
        }

        /// <summary>
        /// Reads only bytes that have already arrived, so it does not block, and returns everything
        /// collected since the last BufforClear. For example, three bytes now and two on the next
        /// call give arrays of 3 and then 5 bytes.
        /// </summary>
        public byte[] GetRxBuffor() {

            if (netStream != null && netStream.CanRead) {

                int cc = 0;
                while (netStream.DataAvailable) {
                    this.Data.Add((byte)netStream.ReadByte());
                    cc++;
                }
                _Statistics.BytesRcv(cc);
                return this.Data.ToArray();
            }

            return new Byte[0];
        }
        public byte? GetRxByte() {

            if (netStream != null && netStream.CanRead) {
                if (netStream.DataAvailable) {
                    return (byte)netStream.ReadByte();
                }

            }

            return null;
        }


        /// <summary>
        /// Counts one received frame on every call, even when the list is already empty.
        /// </summary>
        public void BufforClear() {
            _Statistics.FramesRcv +=1;
            this.Data.Clear();

        }
        public void Flush() {
        }



        public bool IsConnected {
            get { return tcpClient != null && tcpClient.Connected; }
        }

        public void LoadCFG(CFG.mainConfig cfg) {

            host = cfg.Connection.ETH_Host;
            port = cfg.Connection.ETH_Port;
        }

        public dalleMex.cStatistics Statistics {
            get { return _Statistics; }
        }

        public bool IsFlashing {
            get { return false; }
        }

        public string Information {
            get { return "Socket " + host + ":" + port; }
        }

        public int DefaultTimeOut {
            get { return 1000; }
        }

        public int SetNumberOfWaitingFrames {
            set {
                
            }
        }

        
    }
}
