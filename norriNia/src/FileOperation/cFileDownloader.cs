/*
 * Downloads one file from the device into memory. Over an HTTP connection it uses a WebClient
 * request. Otherwise it sends Disk_GetFileInfo and, with caching on, Disk_GetFileCRC through
 * dalleMex. Unless the static Buffer holds a copy with a matching CRC and size, it then requests
 * Disk_GetFile packs one after another until the reported size is reached, and caches the result.
 * A 10-second timer, restarted on each reply or progress report, ends the download with
 * TimeOutError. Every outcome is recorded in Status and raised as an event on the constructing
 * thread's context.
 */
using System;
using System.Net;
using norriNia.Command;
using norriNia.Data;
using norriNia.CFG;

namespace norriNia.FileOperation
{
    public class cFileDownloader : IDisposable
    {
        private dalleMex dallemex;
        private System.Timers.Timer tm;

        /// <summary>
        /// Tag on every command of the current download. Download replaces it, so late replies to
        /// an earlier download no longer match.
        /// </summary>
        string IDT = DateTime.Now.ToString("yyyyMMddHHmmssfffff");
        private bool _IsDisposed;
        /// <summary>
        /// Bytes asked for per Disk_GetFile request; reset from the configuration on each Download.
        /// </summary>
        private UInt16 PackSize = 512;
        private bool _IsChache = false;
        /// <summary>
        /// The CRC and file-info replies may come in either order. Whichever arrives second calls
        /// GetFromCacheOrPacks, which needs both the size and the CRC.
        /// </summary>
        private byte? _CRC8 = null;
        private bool _FileInfoReceived = false;


        private bool _EnableCache = true;

        bool UseHttp = true;
        private WebClient client;
        private eState _CurrentState = eState.Wait;
        public eState Status { get { return _CurrentState; } }
        /// <summary>
        /// Holds the file; it can be the same array as a cache entry.
        /// </summary>
        private byte[] _data = new byte[] { };
        private DateTime _StartDownload = DateTime.MinValue;
        private DateTime _StopDownload = DateTime.MinValue;
        /// <summary>
        /// Bytes received so far; _FileSize is the expected total.
        /// </summary>
        private Int64 _index = 0;
        private Int64 _FileSize = 0;
        /// <summary>
        /// Set by a timeout, Abort or a missing file; later dalleMex replies for this tag are then
        /// dropped.
        /// </summary>
        private bool _Abort = false;

        /// <summary>
        /// Static, so all downloaders in the process share one cache.
        /// </summary>
        public static cFileCacheList Buffer = new cFileCacheList();

        private System.Threading.SynchronizationContext syncContext;

        public String FileName = "";

        public cFileDownloader(dalleMex dallemex)
        {
            client = new WebClient();
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(client_DownloadDataCompleted);
            syncContext = System.Threading.SynchronizationContext.Current;

            // Watchdog interval in milliseconds; the timer starts only in Download.
            tm = new System.Timers.Timer(10000);
            tm.Elapsed += new System.Timers.ElapsedEventHandler(tm_Elapsed);

            this.dallemex = dallemex;
            this.dallemex.CommandCompleted += new dalleMex.GenericEventHandler<dalleMex.CommandCompletedEventArgs>(dallemex_CommandCompleted);
        }

        void tm_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            tm.Stop();
            SetTimeOut();
        }

        /// <summary>
        /// Cancelling the HTTP request makes its completion arrive as Cancelled, so it is not
        /// reported again. _Abort drops any pending pack replies.
        /// </summary>
        private void SetTimeOut()
        {
            tm.Stop();
            if (client.IsBusy)
            {
                client.CancelAsync();
            }
            _Abort = true;
            _CurrentState = eState.ErrorTimeOut;
            PostCallback(TimeOutErrorEventHandler, EventArgs.Empty);
        }

        /// <summary>
        /// Restarting gives a full 10 seconds from the latest sign of life. It is skipped once the
        /// timer has been disposed.
        /// </summary>
        private void tmReset()
        {
            if (_IsDisposed)
            {
                return;
            }

            tm.Stop();
            tm.Start();
        }

        private void dallemex_CommandCompleted(object sender, dalleMex.CommandCompletedEventArgs args)
        {
            if (args.Command.ID != IDT)
            {
                return;
            }
            if (_Abort)
            {
                tm.Stop();
                return;
            }

            switch (args.Command.CommandName)
            {
                case eCommandName.Disk_GetFileInfo:
                    tmReset();
                    if (args.Command.Status != eCommandStatus.Ok) // Plik nie znaleziony!
                    {
                        tm.Stop();
                        _Abort = true; // the CRC's reply, when it comes later, is not reported missing again
                        _CurrentState = eState.ErrorFileNotFound;
                        PostCallback(FileNotFoundErrorEventHandler, EventArgs.Empty);
                    }
                    else
                    {
                        // A fresh download starts from offset 0 with an empty buffer. A later
                        // AppendData therefore allocates a new array and does not write into one
                        // held by the cache.
                        data_DiskFileInfo di = (data_DiskFileInfo)args.Command.RcvData;
                        _index = 0;
                        _FileSize = di.FileSize;
                        _data = new byte[] { };
                        _FileInfoReceived = true;
                        if (_CRC8.HasValue || !_EnableCache) // with caching on, the choice waits for the CRC's reply too
                        {
                            GetFromCacheOrPacks();
                        }
                    }
                    break;


                case eCommandName.Disk_GetFileCRC:
                    tmReset();
                    if (args.Command.Status != eCommandStatus.Ok) // Plik nie znaleziony!
                    {
                        tm.Stop();
                        _Abort = true; // nor is the file info's
                        _CurrentState = eState.ErrorFileNotFound;
                        PostCallback(FileNotFoundErrorEventHandler, EventArgs.Empty);
                    }
                    else
                    {
                        data_DiskFileCRC di = (data_DiskFileCRC)args.Command.RcvData;
                        _CRC8 = di.CRC8;
                        if (_FileInfoReceived)
                        {
                            GetFromCacheOrPacks();
                        }
                    }
                    break;

                // A pack that timed out on the device side ends the whole download as a timeout;
                // any other failure ends it as a download error.
                case eCommandName.Disk_GetFile:
                    tmReset();
                    if (args.Command.Status == eCommandStatus.ErrorTimeOut)
                    {
                        SetTimeOut();
                    }
                    else if (args.Command.Status != eCommandStatus.Ok)
                    {
                        tm.Stop();
                        _CurrentState = eState.ErrorFileDownload;
                        PostCallback(FileDownloadErrorEventHandler, EventArgs.Empty);
                    }
                    else if (_FileSize > 0)
                    {
                        // Packs are appended only when a nonzero size is expected; an empty file
                        // has already completed in GetPack.
                        data_DiskFile dt = (data_DiskFile)args.Command.RcvData;
                        try
                        {
                            AppendData(dt.data);
                        }
                        catch
                        {
                            _CurrentState = eState.ErrorFileDownload;
                            PostCallback(FileDownloadErrorEventHandler, EventArgs.Empty);
                            tm.Stop();
                            return;
                        }

                        // The offset advances by the bytes actually received, so a short reply
                        // makes the next request start at the right place.
                        _index += dt.data.Length;
                        _StopDownload = DateTime.Now;
                        PostCallback(FilePartDownloadedEventHandler, EventArgs.Empty);

                        if (this._index < this._FileSize)
                        {
                            GetPack();
                        }
                        else
                        {
                            tm.Stop();
                            _CurrentState = eState.Ok;
                            PostCallback(FileDownloadCompleteEventHandler, EventArgs.Empty);
                            // The finished file is cached after the completion event has been
                            // queued.
                            SaveToCache();
                        }
                    }
                    break;
            }
        }

        private void GetFromCacheOrPacks()
        {
            if (_CRC8.HasValue && _EnableCache)
            {
                // Cache entries hold an int size, so a file above int.MaxValue bytes never matches
                // and is read in packs.
                cFileCache FBuffer = _FileSize <= int.MaxValue ? Buffer.Find(FileName, _CRC8.Value, (int)_FileSize) : null;
                if (FBuffer != null)
                {
                    // A cache hit sends no Disk_GetFile at all and sets IsChache.
                    // FilePartDownloaded and FileDownloadComplete still fire as for a real
                    // download.
                    tm.Stop();
                    _data = FBuffer.Data;
                    _index = _data.Length;
                    _IsChache = true;
                    PostCallback(FilePartDownloadedEventHandler, EventArgs.Empty);
                    _StopDownload = DateTime.Now;
                    _CurrentState = eState.Ok;
                    PostCallback(FileDownloadCompleteEventHandler, EventArgs.Empty);
                }
                else
                {
                    GetPack();
                }
            }
            else
            {
                GetPack();
            }
        }

        /// <summary>
        /// Throws when a part would run past the expected size. The buffer grows to the larger of
        /// what is needed and double its length, capped at _FileSize. For a 1300-byte file in
        /// 512-byte parts the length goes 512, then 1024, then 1300, so it ends at exactly the file
        /// size.
        /// </summary>
        private void AppendData(byte[] part)
        {
            if (part.Length > _FileSize - _index)
            {
                throw new ArgumentOutOfRangeException("part");
            }
            long needed = _index + part.Length;
            if (needed > _data.Length)
            {
                long size = Math.Min(Math.Max(needed, (long)_data.Length * 2), _FileSize);
                byte[] buf = new byte[size];
                Array.Copy(_data, buf, _index);
                _data = buf;
            }
            Array.Copy(part, 0, _data, _index, part.Length);
        }

        /// <summary>
        /// Requests the next pack at _index. For 1300 bytes with PackSize 512, the packs start at
        /// 0, 512 and 1024 and are 512, 512 and 276 bytes long.
        /// </summary>
        private void GetPack()
        {
            _IsChache = false;
            data_DiskFile dt = new data_DiskFile();
            //    |62dc0002:0000: 0000 0000 2200 2f73 7973 7465 6d5f 696e    ........"./system_in
            //    0000: xxxx:xxxx = Index pliku
            //    0004: MSB:LSB = Ilość bajtów do odczytania
            //    0006: nazwa pliku (bez znaku końca)+00
            dt.File = this.FileName;
            dt.Index = _index;
            dt.Length = (_FileSize - _index) > PackSize ? PackSize : (UInt16)(_FileSize - _index);


            // A length of zero means nothing is left, which here happens only for an empty file.
            if (dt.Length > 0)
            {
                dallemex.Send(cCommand.GetCmd(eCommandName.Disk_GetFile, dt), false, IDT);
            }
            else
            {
                // An empty file is complete as soon as its info has come.
                tm.Stop();
                _StopDownload = DateTime.Now;
                _CurrentState = eState.Ok;
                PostCallback(FileDownloadCompleteEventHandler, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Any request still running is cancelled first. An exception while starting the request is
        /// reported as a download error right away.
        /// </summary>
        private void DownloadUrl(string url)
        {
            _StartDownload = DateTime.Now;
            _Abort = false;
            _IsChache = false;
            if (client.IsBusy)
            {
                client.CancelAsync();
            }
            try
            {
                client.DownloadDataAsync(new System.Uri(url));
            }
            catch
            {
                _StopDownload = DateTime.Now;
                tm.Stop();
                _CurrentState = eState.ErrorFileDownload;
                PostCallback(FileDownloadErrorEventHandler, EventArgs.Empty);
            }
        }

        void client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // A request cancelled by the timeout or Abort has already been reported.
            if (e.Cancelled)
            {
                return;
            }
            // Every completed request, failed or not, stops the watchdog.
            _StopDownload = DateTime.Now;
            tm.Stop();
            if (e.Error != null)
            {
                _CurrentState = eState.ErrorFileDownload;
                PostCallback(FileDownloadErrorEventHandler, EventArgs.Empty);
                return;
            }
            _data = e.Result;
            _index = _data.Length;
            _CurrentState = eState.Ok;
            PostCallback(FileDownloadCompleteEventHandler, EventArgs.Empty);
        }

        /// <summary>
        /// Each progress report counts as activity. TotalBytesToReceive is -1 when the server sends
        /// no length, and PercentComplette clamps that case to 0.
        /// </summary>
        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            tmReset();
            _FileSize = e.TotalBytesToReceive;
            _index = e.BytesReceived;
            _StopDownload = DateTime.Now;
            PostCallback(FilePartDownloadedEventHandler, EventArgs.Empty);
        }

        /// <summary>
        /// Stores the buffer without copying. Its length equals _FileSize because AppendData caps
        /// growth there, so the size check in Find matches on the next download of an unchanged
        /// file.
        /// </summary>
        private void SaveToCache()
        {
            if (_CRC8.HasValue && _EnableCache)
            {
                cFileCache fb = new cFileCache();
                fb.CRC8 = _CRC8.Value;
                fb.Data = _data;
                fb.FileName = FileName;
                fb.Size = _data.Length;
                Buffer.Add(fb);
            }
        }
        public void Download(string FileName)
        {
            _CurrentState = eState.Wait;
            client.Headers.Clear();
            // The authorization header is rebuilt on every call from the configured credentials.
            client.Headers.Add(HttpRequestHeader.Authorization, "Basic " + Static.mainConfig.Connection.ETHUserPassToBase64);
            PackSize = (ushort)Static.mainConfig.Connection.FileDownloadPackSize;
            // Over RS232 a pack is at most 512 bytes, so a configured 1024 becomes 512.
            if (Static.mainConfig.Connection.ConnectionType == mainConfig.sConnection.eConnectionType.RS232)
            {
                if (PackSize > 512)
                {
                    PackSize = 512;
                }
            }
            _EnableCache = Static.mainConfig.Connection.RS232_EnableCachingOfFiles;
            // HTTP is used only when the connection type is HTTP. Every other type goes through
            // device commands.
            if (UseHttp && Static.mainConfig.Connection.ConnectionType == mainConfig.sConnection.eConnectionType.HTTP)
            {
                tm.Start();
                DownloadUrl("http://" + Static.mainConfig.Connection.ETH_Host + ":" + Static.mainConfig.Connection.ETH_HTTPPort + FileName);
            }
            else
            {
                IDT = DateTime.Now.ToString("yyyyMMddHHmmssfffff");
                this.FileName = FileName;
                _StartDownload = DateTime.Now;
                _Abort = false;
                _CRC8 = null; // the previous file's CRC must not pick this file's cache
                _FileInfoReceived = false;
                dallemex.SendNow(cCommand.GetCmd(eCommandName.Disk_GetFileInfo, new data_DiskFileName(FileName)), IDT);
                if (_EnableCache)
                {
                    // Without caching no CRC is asked for, and the file-info reply alone starts
                    // the packs.
                    dallemex.SendNow(cCommand.GetCmd(eCommandName.Disk_GetFileCRC, new data_DiskFileName(FileName)), IDT);
                }
                tm.Start();
            }
        }

        /// <summary>
        /// Cancels HTTP, stops the watchdog and marks the download aborted, so no further pack
        /// replies or timeouts are reported.
        /// </summary>
        public void Abort()
        {
            if (client.IsBusy)
            {
                client.CancelAsync();
            }
            tm.Stop();
            _Abort = true;
            _CurrentState = eState.ErrorDownloadInterrupted;
            PostCallback(DownloadInterruptedEventHandler, EventArgs.Empty);
        }

        /// <summary>
        /// When the file exists and AskReplace is true, a Yes/No dialog is shown and the file is
        /// written only on Yes.
        /// </summary>
        public void SaveToFile(string file, bool AskReplace)
        {
            if (AskReplace && System.IO.File.Exists(file))
            {
                if (System.Windows.Forms.MessageBox.Show("Plik " + file + " już istnieje na dysku.\nChcesz go zastąpić ?", "Uwaga !", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
                {
                    SaveToFile(file);
                }
            }
            else
            {
                SaveToFile(file);
            }
        }

        public void SaveToFile(string file)
        {
            // Creates the target folder first so WriteAllBytes can create the file.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllBytes(file, _data);
        }

        public byte[] GetData()
        {
            // Returns a copy, so callers cannot change the buffer or the cache entry it may share.
            return (byte[])_data.Clone();
        }

        public int PercentComplette
        {
            get
            {
                // For example, 768 of 1300 bytes gives 59. The result is clamped to 0–100.
                int ret = (int)(((double)_index / (double)_FileSize) * 100);
                if (ret < 0)
                {
                    return 0;
                }
                if (ret > 100)
                {
                    return 100;
                }
                return ret;
            }
        }

        public bool IsChache { get { return _IsChache; } }

        public double Speed
        {
            get
            {
                if (_FileSize > 0)
                {
                    // Bytes received divided by the seconds from start to the last received data.
                    // For example, 1300 bytes in 2 seconds gives 650.
                    return ((double)_index / ((_StopDownload - _StartDownload).TotalSeconds));
                }
                return 0;
            }
        }

        public double TotalTime
        {
            get
            {
                return (_StopDownload - _StartDownload).TotalSeconds;
            }
        }

        public long Index { get { return _index; } }
        public long Length { get { return _FileSize; } }
        public delegate void GenericEventHandler<A>(Object sender, A args);

        #region GenericEvents

        /// <summary>
        /// Nothing is raised after Dispose. Without a captured context, handlers run on the timer,
        /// WebClient or dalleMex thread that raised the event.
        /// </summary>
        protected void PostCallback<A>(GenericEventHandler<A> handler, A args)
        {
            if (handler != null)
            {
                if (!_IsDisposed)
                {
                    if (syncContext != null)
                    {
                        syncContext.Post(delegate { handler(this, args); }, null);

                    }
                    else
                    {
                        handler(this, args);
                    }
                }
            }
        }

        public enum eState
        {
            Wait, Ok, Error, ErrorTimeOut, ErrorFileNotFound, ErrorFileDownload, ErrorDownloadInterrupted
        }

        #region Events

        private GenericEventHandler<EventArgs> FilePartDownloadedEventHandler; // EventHandlers

        /// <summary>
        /// Częsć lub całosć pliku pobrana
        /// </summary>
        public event GenericEventHandler<EventArgs> FilePartDownloaded // EventHandler
        {
            // Synchronized locks the instance while handlers are added or removed.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.FilePartDownloadedEventHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.FilePartDownloadedEventHandler -= value; }
        }

        private GenericEventHandler<EventArgs> FileDownloadCompleteEventHandler; // EventHandlers

        /// <summary>
        /// Pobieranie pliku zakończone
        /// </summary>
        public event GenericEventHandler<EventArgs> FileDownloadComplete // EventHandler
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.FileDownloadCompleteEventHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.FileDownloadCompleteEventHandler -= value; }
        }
        private GenericEventHandler<EventArgs> FileDownloadErrorEventHandler; // EventHandlers

        /// <summary>
        /// Błąd podczas pobierania pliku
        /// </summary>
        public event GenericEventHandler<EventArgs> FileDownloadError // EventHandler
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.FileDownloadErrorEventHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.FileDownloadErrorEventHandler -= value; }
        }
        private GenericEventHandler<EventArgs> FileNotFoundErrorEventHandler; // EventHandlers

        /// <summary>
        /// Nie znaleziono pliku
        /// </summary>
        public event GenericEventHandler<EventArgs> FileNotFoundError // EventHandler
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.FileNotFoundErrorEventHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.FileNotFoundErrorEventHandler -= value; }
        }
        private GenericEventHandler<EventArgs> TimeOutErrorEventHandler; // EventHandlers

        /// <summary>
        /// Przekroczono czas oczekiwania
        /// </summary>
        public event GenericEventHandler<EventArgs> TimeOutError // EventHandler
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.TimeOutErrorEventHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.TimeOutErrorEventHandler -= value; }
        }
        private GenericEventHandler<EventArgs> DownloadInterruptedEventHandler; // EventHandlers

        /// <summary>
        /// Przerwano pobieranie pliku
        /// </summary>
        public event GenericEventHandler<EventArgs> DownloadInterrupted // EventHandler
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.DownloadInterruptedEventHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.DownloadInterruptedEventHandler -= value; }
        }



        #endregion
        #endregion

        /// <summary>
        /// Detaches from dalleMex, the timer and the WebClient, so replies and ticks that arrive
        /// afterwards no longer reach this instance.
        /// </summary>
        public void Dispose()
        {
            _IsDisposed = true;
            dallemex.CommandCompleted -= dallemex_CommandCompleted;
            tm.Elapsed -= tm_Elapsed;
            tm.Dispose();

            if (client != null)
            {
                if (client.IsBusy)
                {
                    client.CancelAsync();
                }
                client.DownloadProgressChanged -= client_DownloadProgressChanged;
                client.DownloadDataCompleted -= client_DownloadDataCompleted;
                client.Dispose();
            }
        }
    }
}
