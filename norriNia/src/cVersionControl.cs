/*
 * Tracks current and available versions of the device firmware, this application and the web
 * files, checking them on a background thread. The constructor subscribes to device events and
 * starts the thread. The thread checks when automatic updates are enabled and the configured
 * number of minutes has passed since LastCheck. Connect, leaving flash mode and Check reset
 * LastCheck, which forces a new check within about 100 ms. The IsNew properties compare the
 * results, and Dispose unsubscribes and stops the thread.
 */
using System;
using System.Xml;
using System.IO;
using System.Net;
using norriNia.Command;
using System.Threading;
using System.Web;
using norriNia.FileOperation;


namespace norriNia
{
    public class cVersionControl : IDisposable
    {
        dalleMex dallemex;
        CFG.mainConfig cfg;


        /// <summary>
        /// Public fields written by the worker thread and by event handlers, and read through the
        /// IsNew properties. Null means unknown.
        /// </summary>
        public Version DeviceVersion_Current;
        public Version DeviceVersion_Available;

        public Version AppVersion_Current;
        public Version AppVersion_Available;

        public Version WWWVersion_Current;
        public Version WWWVersion_Available;

        /// <summary>
        /// MinValue makes the first loop, and any reset, start a check at once.
        /// </summary>
        DateTime LastCheck = DateTime.MinValue;
        Double CheckEveryNMin = 1;
        
        Thread thMain;
        /// <summary>
        /// Volatile so the worker sees the change made by Dispose.
        /// </summary>
        volatile bool thWork = true;

        cFileDownloader fd;

        /// <summary>
        /// The thread starts here, so a check can begin before the constructor returns.
        /// </summary>
        public cVersionControl(dalleMex dallemex, Version AppVersion_Current, CFG.mainConfig cfg) {
            this.AppVersion_Current = AppVersion_Current;
            this.dallemex = dallemex;
            this.cfg = cfg;

            CheckEveryNMin = cfg.Main.AutoCheckUpdatesFrequency;

            dallemex.CommandCompleted += new dalleMex.GenericEventHandler<dalleMex.CommandCompletedEventArgs>(dallemex_CommandCompleted);
            dallemex.Connected += new dalleMex.GenericEventHandler<EventArgs>(dallemex_Connected);
            dallemex.ExitFlashMode += new dalleMex.GenericEventHandler<EventArgs>(dallemex_ExitFlashMode);

            fd = new cFileDownloader(this.dallemex);
            fd.FileDownloadComplete += new cFileDownloader.GenericEventHandler<EventArgs>(fd_FileDownloadComplete);

            thMain = new Thread(new ThreadStart(MainThread));
            thMain.Start();
            
        }

        /// <summary>
        /// Takes the first version element of the downloaded device file. A failure leaves the
        /// previous value in place.
        /// </summary>
        void fd_FileDownloadComplete(object sender, EventArgs args) {
            try {
                MemoryStream MS = new MemoryStream(fd.GetData());
                XmlDocument XMLD = new XmlDocument();
                XMLD.XmlResolver = null;

                XMLD.Load(MS);
                MS.Dispose();

                WWWVersion_Current = new Version(XMLD.GetElementsByTagName("version")[0].InnerText);
            } catch {
            }
        }

        void dallemex_ExitFlashMode(object sender, EventArgs args) {
            LastCheck = DateTime.MinValue;
        }

        void dallemex_Connected(object sender, EventArgs args) {
            LastCheck = DateTime.MinValue;
        }

        /// <summary>
        /// Only a successful version command that returned data sets the current device version.
        /// Text that is not a valid version is ignored.
        /// </summary>
        void dallemex_CommandCompleted(object sender, dalleMex.CommandCompletedEventArgs args) {
            if (args.Command.Status == eCommandStatus.Ok && args.Command.RcvData != null && args.Command.CommandName == eCommandName.CMD_CFG_VERSION) {
                try {
                    DeviceVersion_Current = new Version(args.Command.RcvData.ToString());
                } catch {
                }
            }
        }

        /// <summary>
        /// Wymuszmy sprawdzenie nowej wersji
        /// </summary>
        public void Check() {
            LastCheck = DateTime.MinValue;
        }

        /// <summary>
        /// AppVersion_Current is kept because only the constructor sets it.
        /// </summary>
        public void Reset() {
            DeviceVersion_Current = null;
            DeviceVersion_Available = null;

            AppVersion_Available = null;

            WWWVersion_Current = null;
            WWWVersion_Available = null;
        }


        private void MainThread() {
            while (thWork) {
                if (cfg.Main.AutoCheckUpdates && LastCheck.AddMinutes(CheckEveryNMin) < DateTime.Now) {
                    // Set before the network calls, so a slow check is not started again while it
                    // runs.
                    LastCheck = DateTime.Now;

                    dallemex.SendNow(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION));

                    try {
                        // Sends whatever DeviceVersion_Current holds right now. A null result from
                        // CheckNewVersion throws here and is caught, leaving the available version
                        // null.
                        DeviceVersion_Available = cFlash.CheckNewVersion("auto_" + (DeviceVersion_Current != null ? DeviceVersion_Current.ToString() : "")).version;
                    } catch { DeviceVersion_Available = null; }
                    
                    CheckAppVersion();

                    // The web file versions are checked only for HTTP connections. The current one
                    // comes from the device's file through the downloader, the available one from
                    // the remote XML.
                    if (cfg.Connection.ConnectionType == CFG.mainConfig.sConnection.eConnectionType.HTTP) {
                        fd.Download("/www/www.xml");
                        CheckWWWVersion();
                    }


                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Sends the application version in the query and takes the first version element of the
        /// reply. Any failure sets the available version to null.
        /// </summary>
        private void CheckAppVersion() {
          
                try {
                    WebClient WC = new WebClient();

                    byte[] B = WC.DownloadData("http://go.updates.example/link/" + Static.mainConfig.Main.UpdateHashXmlPC + "/auto_" + (AppVersion_Current != null ? AppVersion_Current.ToString() : ""));

                    MemoryStream MS = new MemoryStream(B);
                    XmlDocument XMLD = new XmlDocument();
                    XMLD.XmlResolver = null;

                    XMLD.Load(MS);
                    MS.Dispose();
                  
                    AppVersion_Available = new Version(XMLD.GetElementsByTagName("version")[0].InnerText);

                    WC.Dispose();
                } catch {
                    AppVersion_Available = null;             
                }   


               
          
        }

        private void CheckWWWVersion() {

            try {
                WebClient WC = new WebClient();

                // The query sends the application version, not a web version.
                byte[] B = WC.DownloadData("http://go.updates.example/link/" + Static.mainConfig.Main.UpdateWWWXml + "/auto_" + (AppVersion_Current != null ? AppVersion_Current.ToString() : ""));

                MemoryStream MS = new MemoryStream(B);
                XmlDocument XMLD = new XmlDocument();
                XMLD.XmlResolver = null;

                XMLD.Load(MS);
                MS.Dispose();

                WWWVersion_Available = new Version(XMLD.GetElementsByTagName("version")[0].InnerText);

                WC.Dispose();
            } catch {
                WWWVersion_Available = null;
            }
        }

        /// <summary>
        /// Null while either version is unknown. Version compares component by component, so 1.2.10
        /// is newer than 1.2.9.
        /// </summary>
        public Boolean? DeviceVersion_IsNew {
            get {
                if (DeviceVersion_Available != null && DeviceVersion_Current != null)
                    return DeviceVersion_Available > DeviceVersion_Current;
                return null;
            }
        }
        public Boolean? AppVersion_IsNew {
            get {
                if (AppVersion_Available != null && AppVersion_Current != null)
                    return AppVersion_Available > AppVersion_Current;
                return null;
            }
        }
        public Boolean? WWWVersion_IsNew {
            get {
                if (WWWVersion_Available != null && WWWVersion_Current != null)
                    return WWWVersion_Available > WWWVersion_Current;
                return null;
            }
        }


        /// <summary>
        /// Removing a new delegate works because delegates are equal when their target and method
        /// match. The thread gets 2 seconds to finish its current pass before it is aborted.
        /// </summary>
        public void Dispose() {
            dallemex.CommandCompleted -= new dalleMex.GenericEventHandler<dalleMex.CommandCompletedEventArgs>(dallemex_CommandCompleted);
            dallemex.Connected -= new dalleMex.GenericEventHandler<EventArgs>(dallemex_Connected);
            dallemex.ExitFlashMode -= new dalleMex.GenericEventHandler<EventArgs>(dallemex_ExitFlashMode);

            thWork = false;
            if (thMain != null && thMain.IsAlive) {
                if (!thMain.Join(2000))
                    thMain.Abort();
            }
        }
    }
}
