/*
 * Sends a DELETE, or a PUT of a byte array, to the controller's HTTP port over a raw TcpClient.
 * Host, port and Basic credentials come from Static.mainConfig. Each operation opens its own
 * connection, writes a hand-built HTTP/1.1 request and reads the reply in WaitForResponse, then
 * disconnects. The result is kept in LastStatus (null while running) and LastTextStatus, and is
 * reported through events that PostCallback sends to the SynchronizationContext captured at
 * construction. DeleteData runs on the caller's thread, while UploadData starts a worker thread.
 * The worker writes in 512-byte chunks and updates _index/_FileSize for PercentComplette.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using norriNia;

namespace norriNia.FileOperation
{
    public class cHttpFileOperation
    {
        public delegate void GenericEventHandler<A>(object sender, A args);
        public event GenericEventHandler<EventArgs> FilePartUploaded;
        public event GenericEventHandler<OperationCompleteEventArgs> OperationComplete;
        public event GenericEventHandler<OperationErrorEventArgs> OperationError;

        private TcpClient tcpClient;
        private NetworkStream netStream;
        private bool _Finish;
        private int _index;
        private int _FileSize;
        private bool _Abort;

        /// <summary>
        /// One minute is how long WaitForResponse waits for the first reply byte.
        /// </summary>
        private TimeSpan tsTimeOut = new TimeSpan(0, 0, 1, 0, 0);

        private SynchronizationContext syncContext;

        public bool? LastStatus = null;
        public string LastTextStatus = "";
           
        public class OperationCompleteEventArgs : EventArgs
        {
            public string Response;
        }

        public class OperationErrorEventArgs : EventArgs
        {
            public System.Exception exception;
        }

        public cHttpFileOperation()
        {
            // Created on a WinForms UI thread, this holds that thread's context so events are
            // posted there; on a plain thread it is null and handlers run directly on the worker.
            syncContext = SynchronizationContext.Current;
        }


        private void Connect()
        {

            tcpClient = new TcpClient();
            IAsyncResult ar = tcpClient.BeginConnect(Static.mainConfig.Connection.ETH_Host, Static.mainConfig.Connection.ETH_HTTPPort, null, null);
            System.Threading.WaitHandle wh = ar.AsyncWaitHandle;
            // Waits at most 1000 ms; after a timeout the half-open client is closed before
            // throwing, so no socket is left behind.
            bool connected = wh.WaitOne(1000, true);
            
            if (!connected)
            {
                tcpClient.Close();
                tcpClient = null;
                throw new Exception("Brak połaczenia ze sterownikiem: " + Static.mainConfig.Connection.ETH_Host + ":" + Static.mainConfig.Connection.ETH_HTTPPort.ToString());
            }
            
            // EndConnect rethrows a failed connect that completed within the wait, so a refused
            // connection also ends in the caller's catch.
            tcpClient.EndConnect(ar);
            netStream = tcpClient.GetStream();            


        }

        private void Disconnect()
        {
            if (netStream != null)
            {
                netStream.Close();
                netStream.Dispose();
            }
            if (tcpClient != null)
            {
                tcpClient.Close();
            }
        }
        private void WaitForResponse()
        {
            
            //czekam na odpowiedź serwera
            DateTime time = DateTime.Now + tsTimeOut;
            // Polls every 10 ms until the first byte arrives or the timeout passes; on timeout s
            // stays empty and is reported as an error.
            while (!netStream.DataAvailable && time > DateTime.Now)
            {
                System.Threading.Thread.Sleep(10);
            }
            List<byte> response = new List<byte>();
            // Reads only bytes already buffered and stops as soon as DataAvailable turns false.
            while (netStream.DataAvailable)
            {
                response.Add((byte)netStream.ReadByte());
            }
            string s = Encoding.UTF8.GetString(response.ToArray());
            LastTextStatus = s;
            
            // Any 2xx status (201 Created for an upload, 200 or 204 for a delete) counts as success;
            // any other status and an empty reply after timeout raise OperationError.
            if (s.StartsWith("HTTP/1.0 2") || s.StartsWith("HTTP/1.1 2"))
            {
                //OK              
                LastStatus = true;
                OperationCompleteEventArgs completeArgs = new OperationCompleteEventArgs();
                completeArgs.Response = s;
                PostCallback(OperationComplete, completeArgs);
            }
            else
            {
                //ERROR
                LastStatus = false;
                OperationErrorEventArgs errorArgs = new OperationErrorEventArgs();
                errorArgs.exception = new Exception(s);
                PostCallback(OperationError, errorArgs);
            }
        }


        public void DeleteData(string RemoteFile)
        {
            try
            {
                // null marks the operation as running until WaitForResponse or the catch below
                // sets it.
                LastStatus = null;
                Connect();
                string header = "DELETE " + RemoteFile + " HTTP/1.1\r\n";
                header += "Authorization: Basic " + Static.mainConfig.Connection.ETHUserPassToBase64 + "\r\n";
                header += "Connection: close\r\n";
                header += "\r\n"; //content is complette


                byte[] dataToSendFirst = Encoding.UTF8.GetBytes(header);
                netStream.Write(dataToSendFirst, 0, dataToSendFirst.Length);
                WaitForResponse();
            }
            catch (System.Exception ex)
            {
                OperationErrorEventArgs errorArgs = new OperationErrorEventArgs();
                errorArgs.exception = ex;
                LastStatus = false;
                LastTextStatus = ex.Message;
                PostCallback(OperationError, errorArgs);
            }
            finally
            {
                Disconnect();
            }
        }



        /// <summary>
        /// Carries both upload arguments through the single object parameter of Thread.Start.
        /// </summary>
        class cData
        {
            public string RemoteFile;
            public byte[] Data;
        }
        private void thUploadData(object o)
        {
            try
            {
                LastStatus = null;
                cData data = (cData)o;


                Connect();
                // Disables Nagle batching so each 512-byte write is sent at once.
                tcpClient.NoDelay = true;
                
                string header = "PUT " + data.RemoteFile + " HTTP/1.1\r\n";
                header += "Authorization: Basic " + Static.mainConfig.Connection.ETHUserPassToBase64 + "\r\n";
                // Content-length counts only the body, while _FileSize below also includes the
                // header bytes.
                header += "Content-length: " + data.Data.Length.ToString() + "\r\n";
                header += "Connection: close\r\n";
                header += "\r\n"; //content is complette

                byte[] tmp = Encoding.UTF8.GetBytes(header);
                byte[] dataToSend = new byte[tmp.Length + data.Data.Length];
                Array.Copy(tmp, 0, dataToSend, 0, tmp.Length);
                Array.Copy(data.Data, 0, dataToSend, tmp.Length, data.Data.Length);

                DateTime lastData = DateTime.Now;

                // A 120-byte header plus a 1000-byte body gives 1120 bytes, sent as 512, 512 and
                // then 96 once mtu shrinks to the remainder.
                int mtu = 512;
                _index = 0;
                _FileSize = dataToSend.Length;

                while (_index < dataToSend.Length)
                {
                    Thread.Sleep(64);
                    if (netStream.CanWrite)
                    {
                        if ((dataToSend.Length - _index) < mtu)
                            mtu = (dataToSend.Length - _index);
                        netStream.Write(dataToSend, _index, mtu);
                        _index += mtu;
                        PostCallback(FilePartUploaded, EventArgs.Empty);
                        lastData = DateTime.Now;
                    }

                    //if is data, update datetime
                    if ((lastData.AddSeconds(5)) < DateTime.Now)
                    {
                        throw new Exception("TimeOut !");
                    }
                }
                
                WaitForResponse();
            }
            catch (System.Exception ex)
            {
                OperationErrorEventArgs errorArgs = new OperationErrorEventArgs();
                errorArgs.exception = ex;
                LastStatus = false;
                LastTextStatus = ex.Message;
                PostCallback(OperationError, errorArgs);
            }
            finally
            {
                Disconnect();                
                // Set in finally so a waiting UploadData also returns after an error.
                _Finish = true;
            }
        }

        public void UploadData(string RemoteFile, byte[] Data, bool Wait)
        {
            _Finish = false;
            cData d = new cData();
            d.Data = Data;
            d.RemoteFile = RemoteFile;

            Thread th = new Thread(thUploadData);
            th.Start(d);

            // With Wait true the caller blocks, polling every 10 ms; handlers posted to a UI
            // context run only after this returns.
            while (Wait && !_Finish)
            {
                System.Threading.Thread.Sleep(10);
            }
        }
        public void Abort()
        {
            _Abort = true;
        }

        public int PercentComplette
        {
            get
            {
                // Includes header bytes, so 512 of 1120 sent gives 45 %; the result is clamped to
                // 0–100.
                int f = (int)(((double)_index / (double)_FileSize) * 100.0);
                if (f < 0) return 0;
                if (f > 100) return 100;
                return f;
            }
        }
        protected void PostCallback<A>(GenericEventHandler<A> handler, A args)
        {
            if (handler == null) return;

            if (syncContext != null)
            {
                // Post queues the handler without waiting for it to run.
                syncContext.Post(delegate { handler(this, args); }, null);
            }
            else
            {
                handler(this, args);
            }
        }

    }
}
