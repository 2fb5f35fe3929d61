/*
 * Downloads a queue of remote files one after another through a cFileDownloader and packs each
 * into an in-memory ZIP, also saving it to disk when SaveEnable is set. Add queues files and skips
 * a repeated remote name; Start opens the archive with description.txt and email.txt and requests
 * the first file. Each completion or error event from the downloader records that file's state and
 * requests the next, so progress is driven by those callbacks. After the last file the archive is
 * finished into ZipData and OperationComplette is raised, while Abort sets a flag that the next
 * step acts on. Events go out through PostCallback on the SynchronizationContext captured at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using norriNia.FileOperation;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace norriNia.FileOperation
{
    public class cFileListDownloader : IDisposable
    {
        public class cFile
        {
            public string RemoteFile;
            public string LocalFile;
            public eState Status;
            public int PercentComplette;

            public cFile(string RemoteFile, string LocalFile)
            {
                this.RemoteFile = RemoteFile;
                this.LocalFile = LocalFile;
            }
        }

        public enum eState
        {        
            /// <summary>
            /// Stan powstania obiektu
            /// </summary>
            Ready,
            /// <summary>
            /// Plik pobierany z serwera
            /// </summary>
            Download,
            /// <summary>
            /// Plik przesłany do pliku wynikowego
            /// </summary>
            Complette,
            NotFound,
            ErrorInterrupted,
            ErrorDownload,
            ErrorTimeOut
        }

        /// <summary>
        /// Files in download order; _CurrentFile indexes into it and is -1 just before the first
        /// request.
        /// </summary>
        private List<cFile> _list = new List<cFile>();
        private dalleMex dallemex;
        private cFileDownloader fd;
        private Thread thMain;
        private int _CurrentFile = 0;
        private string _LocalPath = @"d:\_Test";
        private volatile bool thWork = true;
        /// <summary>
        /// Set by Abort or by a failed save and cleared by Start; GetNextFile checks it before
        /// requesting anything.
        /// </summary>
        private bool _Abort = false;
        /// <summary>
        /// When true, each finished file is also written under SavePath; the ZIP copy is made
        /// either way.
        /// </summary>
        public bool SaveEnable = false;
        private ZipOutputStream zip;
        private MemoryStream ZipStream;
        private SynchronizationContext syncContext;

        public string SavePath
        {
            set { _LocalPath = value; }
            get { return _LocalPath; }
        }

        public string ZIP_Description = "";
        public string ZIP_EMail = "";

        private byte[] _ZipData = new byte[0];


        public byte[] ZipData
        {
            get { return _ZipData; }
        }

        public cFileListDownloader(dalleMex dallemex)
        {
            // Captured on the constructing thread so that events posted later run on that thread's
            // context.
            syncContext = SynchronizationContext.Current;
            fd = new cFileDownloader(dallemex);
            fd.FileDownloadComplete += new cFileDownloader.GenericEventHandler<EventArgs>(fd_FileDownloadComplete);
            fd.DownloadInterrupted += new cFileDownloader.GenericEventHandler<EventArgs>(fd_DownloadInterrupted);
            fd.FileDownloadError += new cFileDownloader.GenericEventHandler<EventArgs>(fd_FileDownloadError);
            fd.FileNotFoundError += new cFileDownloader.GenericEventHandler<EventArgs>(fd_FileNotFoundError);
            fd.TimeOutError += new cFileDownloader.GenericEventHandler<EventArgs>(fd_TimeOutError);
            fd.FilePartDownloaded += new cFileDownloader.GenericEventHandler<EventArgs>(fd_FilePartDownloaded);
            this.dallemex = dallemex;
            thMain = new Thread(MainThread);
            thMain.Start();
        }

        void fd_FilePartDownloaded(object sender, EventArgs args)
        {
            // Copies the downloader's percentage for the current file; the figure for the whole
            // queue is PercentComplette.
            _list[_CurrentFile].PercentComplette = fd.PercentComplette;
            PostCallback(FileStateChange, EventArgs.Empty);
        }

        void fd_TimeOutError(object sender, EventArgs args)
        {
            // Each error handler marks the current file and moves on, so one failing file does not
            // stop the queue.
            ChangeStateCurrentFile(eState.ErrorTimeOut);
            GetNextFile();
        }

        void fd_FileNotFoundError(object sender, EventArgs args)
        {
            ChangeStateCurrentFile(eState.NotFound);
            GetNextFile();
        }

        void fd_FileDownloadError(object sender, EventArgs args)
        {
            ChangeStateCurrentFile(eState.ErrorDownload);
            GetNextFile();
        }

        void fd_DownloadInterrupted(object sender, EventArgs args)
        {
            ChangeStateCurrentFile(eState.ErrorInterrupted);
            GetNextFile();
        }

        void fd_FileDownloadComplete(object sender, EventArgs args)
        {
            ChangeStateCurrentFile(eState.Complette);
            try
            {
                // Saving must come before GetNextFile, which starts the next download in the same
                // downloader. If saving throws, GetNextFile is not reached, so the queue stops
                // here with _Abort set and FileSaveError raised.
                SaveCurrentFile();
                GetNextFile();
            }
            catch (Exception e)
            {
                _Abort = true;
                FileSaveErrorAgrs f = new FileSaveErrorAgrs();
                f.ErrorText = e.Message;
                PostCallback(FileSaveError, f);
            }
        }

        void ChangeStateCurrentFile(eState state)
        {
            // The range check covers _CurrentFile being -1 or past the end; the state-change event
            // is posted either way.
            if (_CurrentFile >= 0 && _CurrentFile < Count)
            {
                _list[_CurrentFile].Status = state;
            }
            PostCallback(FileStateChange,EventArgs.Empty);
        }

        void GetNextFile()
        {
            // After Abort, the next downloader event arrives here: the partial archive is dropped,
            // ZipData is emptied and the index returns to 0.
            if (_Abort)
            {
                zip.Dispose();
                ZipStream.Close();
                ZipStream.Dispose();
                _ZipData = new byte[0];
                ChangeStateCurrentFile(eState.ErrorInterrupted);
                _CurrentFile = 0;
                return;
            }
            // With 3 files, indexes 0, 1 and 2 are requested in turn; when 2 finishes, 2 + 1 is
            // not below 3, so the archive is finished.
            if (_CurrentFile + 1 < _list.Count)
            {
                _CurrentFile++;
                ChangeStateCurrentFile(eState.Download);
                fd.Download(_list[_CurrentFile].RemoteFile);
            }
            else
            {
                PostCallback(FileStateChange, EventArgs.Empty);
                zip.Finish();
                zip.Close();
                // ToArray copies the archive bytes into ZipData, which stays valid after the
                // stream is closed.
                _ZipData = ZipStream.ToArray();
                ZipStream.Close();
                ZipStream.Dispose();
                PostCallback(OperationComplette, EventArgs.Empty);
            }
        }

        void SaveCurrentFile()
        {
            if (SaveEnable)
            {
                fd.SaveToFile(Path.Combine(_LocalPath, _list[_CurrentFile].LocalFile));
            }
            // The entry name is the local file name, so each file keeps its relative local path
            // inside the archive.
            zip.PutNextEntry(new ZipEntry(_list[_CurrentFile].LocalFile));
            Byte[] buf = fd.GetData();
            zip.Write(buf, 0, buf.Length);
        }

        void MainThread()
        {
            while (thWork)
            {
                Thread.Sleep(100);
            }
        }

        public int PercentComplette
        {
            get
            {
                if (_list.Count == 0)
                {
                    return 0;
                }
                else
                {
                    // Counts files passed, not bytes: index 2 of 4 gives 50. The clamp covers
                    // index -1 right after Start, which would give -25.
                    int value = (int)((_CurrentFile / (double)_list.Count) * 100);
                    if (value < 0)
                    {
                        return 0;
                    }
                    else if (value > 100)
                    {
                        return 100;
                    }
                    return value;
                }
            }
        }

        public string CurrentFile
        {
            get
            {
                if (_list.Count > 0)
                {
                    return _list[_CurrentFile].RemoteFile;
                }
                else
                {
                    return "";
                }
            }
        }

        public int Index
        {
            get
            {
                return _CurrentFile;
            }
        }

        public void Start()
        {
            _Abort = false;
            if (_list.Count > 0)
            {
                ZipStream = new MemoryStream();
                zip = new ZipOutputStream(ZipStream);
                zip.PutNextEntry(new ZipEntry("description.txt"));
                Byte[] buf = System.Text.Encoding.Default.GetBytes(ZIP_Description);
                zip.Write(buf, 0, buf.Length);
                zip.PutNextEntry(new ZipEntry("email.txt"));
                buf = System.Text.Encoding.Default.GetBytes(ZIP_EMail);
                zip.Write(buf, 0, buf.Length);

                // Set to -1 so that the increment in GetNextFile starts at index 0; with an empty
                // list Start does nothing and raises no event.
                _CurrentFile = -1;
                GetNextFile();
            }
        }
        public void Abort()
        {
            _Abort = true;
            // The flag takes effect only when the downloader next reports and its handler calls
            // GetNextFile.
            fd.Abort();
            PostCallback(OperationAbort, EventArgs.Empty);
        }

        public void Add(cFile file)
        {
            // Files are matched by RemoteFile, so a second file with the same remote name is
            // ignored.
            if (this[file.RemoteFile] == null)
            {
                _list.Add(file);
            }
        }

        /// <summary>
        /// Only the queue is emptied; the index and any open archive are left as they are.
        /// </summary>
        public void Clear()
        {
            _list.Clear();
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public cFile this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        public cFile this[string RemoteFile]
        {
            get
            {
                // Linear search in which the first match wins; null means the name is not queued.
                for (int i = 0; i < _list.Count; i++)
                {
                    if (_list[i].RemoteFile == RemoteFile)
                    {
                        return _list[i];
                    }
                }
                return null;
            }
        }

        protected void PostCallback<A>(GenericEventHandler<A> handler, A args)
        {
            // With no subscribers nothing is posted.
            if (handler == null) return;

            if (syncContext != null)
            {
                // Post is asynchronous, so the handler runs later on the captured context and may
                // see newer state than when it was posted.
                syncContext.Post(delegate(object state)
                {
                    handler(this, args);
                }, null);
            }
            else
            {
                handler(this, args);
            }
        }

        #region Definicja zdarzen
        public delegate void GenericEventHandler<A>(object sender, A args);

        public event GenericEventHandler<EventArgs> FileStateChange;
        public event GenericEventHandler<EventArgs> OperationComplette;
        public event GenericEventHandler<EventArgs> OperationAbort;
        public event GenericEventHandler<FileSaveErrorAgrs> FileSaveError;   
        #endregion

        public void Dispose()
        {
            // Clearing the volatile flag ends the sleep loop in MainThread within about 100 ms.
            thWork = false;
            if (thMain != null)
            {
                if (thMain.IsAlive)
                {
                    if (thMain.Join(2000))
                    {
                        thMain.Abort();
                    }
                }
            }
        }


        public class FileSaveErrorAgrs : EventArgs
        {
            public string ErrorText = "";
        }
    }
}
