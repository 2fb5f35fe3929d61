/*
 * Uploads a firmware image to a device bootloader page by page, and offers static helpers that
 * unpack a zipped firmware package and check a remote XML for a newer version. The caller must
 * call Tick repeatedly. Each call handles at most one received byte: the byte is matched against
 * signature tables that fill in the chip type and sizes, and it drives a state machine from reset
 * through handshake and page transfer to Ready or an error, raising ChangeState on every
 * transition. On the static side, LoadFlash, LoadFlashFile and DownloadFlashFile all go through
 * Decode, while CheckNewVersion caches its result in shared static fields for 60 seconds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using norriNia.Comm;
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using norriNia.Command;
using System.Xml;
using System.Web;
using norriNia.FileOperation;
using System.Threading;

namespace norriNia
{
    public class cFlash
    {
        /// <summary>
        /// Filled either by Decode from a package, or by the version check from XML. The check sets
        /// Hash and leaves Data empty.
        /// </summary>
        public class cFlashFile
        {
            public Version version, versionPC;
            public string Name;
            public string FileName;
            public string Description;
            public string Hash;
            public byte[] Data;
            public DateTime Date = DateTime.MinValue;
        }

        /// <summary>
        /// Static cache shared by every caller. A background thread writes it and CheckNewVersion
        /// reads it.
        /// </summary>
        private static DateTime _LastCheckNewVersion = DateTime.MinValue;
        private static cFlashFile _FF = null;


        private dalleMexCommInterface CommInterface;

        #region Public Type Variable
        /// <summary>
        /// These stay empty or null until matching signature bytes pass through Decode(byte).
        /// </summary>
        public string FlashType
        {
            get { return _FlashType; }
        }
        public int? PageSize {
            get { return _PageSize; }}
        public int? BootSize {
            get { return _BootSize; }}
        public int? FlashSize
        {
            get { return _FlashSize; }}
        public int? EEpromSize
        {
            get { return _EEpromSize; }}
        public int? Pages
        {
            get { return _Pages;}
        }
        #endregion

        #region Dict
        /// <summary>
        /// Map signature bytes received from the bootloader to the chip type and its sizes. Init
        /// fills them.
        /// </summary>
        Dictionary<byte, string> Dict_FlashType = new Dictionary<byte, string>();
        Dictionary<byte, int> Dict_PageSize = new Dictionary<byte, int>();
        Dictionary<byte, int> Dict_BootSize = new Dictionary<byte, int>();
        Dictionary<byte, int> Dict_FlashSize = new Dictionary<byte, int>();
        Dictionary<byte, int> Dict_EEpromSize = new Dictionary<byte, int>();
        #endregion

        #region Type
        private string _FlashType = "";
        private int? _PageSize = null;
        private int? _BootSize = null;
        private int? _FlashSize = null;
        private int? _EEpromSize = null;
        private int? _Pages = null;


        /// <summary>
        /// _data is the image as it came from the package. _FlashData is the copy built by
        /// FlashInit, padded to whole pages.
        /// </summary>
        private byte[] _data = new byte[0];

        private byte[] _FlashData = new byte[0];

        /// <summary>
        /// Index of the next page to send, also reported as CurrentPage and in event args.
        /// </summary>
        private int _PagePtr = 0;

        private eState _State = eState.Reset;

        /// <summary>
        /// Time of the last progress. Tick reports a timeout 8 seconds after it.
        /// </summary>
        private DateTime _TimeOut = DateTime.Now;
        #endregion

        /// <summary>
        /// Snapshot of the upload state taken just before the transition it reports. Sizes stay 0
        /// while still unknown.
        /// </summary>
        public class ChangeStateEventArgs : EventArgs
        {
            public eState OldState = eState.Wait, NewState = eState.Wait;
            public int CurrentPage = 0;
            public int PagesCount = 0;
            public int PageSize = 0;
            public int BootSize = 0;
            public int FlashSize = 0;
            public int EEpromSize = 0;
            public String FlashType = "";
        }
        public enum eState
        {
            Reset = 0,
            Wait=1,
            Hello=2,
            Init=3,
            Flash = 4,
            FlashProgress = 5,
            Ready =100,
            ErrorCRC = 101,
            ErrorTimeOut = 102,
            ErrorBreak = 103
            
        }

        /// <summary>
        /// Init must run before any byte is decoded. The state starts as Reset, so the first Tick
        /// sends the reset command.
        /// </summary>
        public cFlash(dalleMexCommInterface CommInterface, cFlashFile FF )
        {           
            Init();
            this.CommInterface = CommInterface;
            CommInterface.BufforClear();
            _data = FF.Data;
        }

        /// <summary>
        /// Returns false until the type, all four sizes and a non-empty image are known. One page
        /// is always added: 300 bytes at 128 per page gives 300/128+1 = 3 pages (384 bytes), and
        /// exactly 256 bytes also gives 3 pages, the last one all padding.
        /// </summary>
        private Boolean FlashInit() {
            if (_FlashType == "" || !_PageSize.HasValue || !_BootSize.HasValue || !_FlashSize.HasValue || !_EEpromSize.HasValue || _data.Length == 0)
                return false;

            _Pages = _data.Length / _PageSize.Value + 1;

            _FlashData = new byte[Pages.Value * _PageSize.Value];

            int i;
            // Bytes past the end of the image are filled with 0xFF.
            for (i = 0; i < _FlashData.Length; i++) {
                if (i < _data.Length) {
                    _FlashData[i] = _data[i];
                }
                else {
                    _FlashData[i] = 0xFF;
                }
            }

            return true;
        }

        public eState State {
            get {
                return _State;
            }
        }
        public int CurrentPage {
            get {
                return _PagePtr;
            }
        }
        public void Tick() {
            // Applies in every state except Wait, including Ready and the error states, and raises
            // two events: ErrorTimeOut, then Wait.
            if (_TimeOut.AddSeconds(8) < DateTime.Now && State != eState.Wait) {
                _ChangeState(eState.ErrorTimeOut);
                _ChangeState(eState.Wait);
            }


            // Clears the interface buffer, sends the reset command without waiting for a reply,
            // then waits for the bootloader.
            if (State == eState.Reset) {
                CommInterface.BufforClear();
                CommInterface.Send( cCommand.GetCmd(eCommandName.CMD_CFG_RESET_NOACK).BuildSendFrame().BuildSendData());
                _ChangeState(eState.Wait);
                _ResetTimeOut();
                return;
            }

            // Keeps the timeout fresh while waiting for '>', so Wait never times out.
            if (State == eState.Wait)
                _ResetTimeOut();

            // Only one byte is taken per Tick, so the upload moves only as fast as Tick is called.
            byte? Byte = CommInterface.GetRxByte();

            if (Byte.HasValue) {

                // Runs on every byte, in any state, so signature bytes are picked up whenever they
                // arrive.
                Decode(Byte.Value);
                
                // Handshake: a '>' while waiting is answered with '<', and the page counter
                // restarts.
                if (Byte.Value == '>' && State == eState.Wait) {
                    _PagePtr = 0;
                    CommInterface.Send((byte)'<');
                    _ChangeState(eState.Hello);
                    _ResetTimeOut();
                }

                // Also checked on the same byte that entered Hello. It passes only after all
                // signature values are known, then announces Init and at once Flash, raising two
                // events.
                if (State == eState.Hello && FlashInit()) {
                    _PagePtr = 0;
                    _ChangeState( eState.Init);
                    _ResetTimeOut();
                    _ChangeState( eState.Flash);
                }


                if ( State == eState.Flash || State == eState.FlashProgress) {

                    // The bootloader asks for the page count. It is sent high byte first, so 300
                    // pages go out as 0x01, 0x2C, and 0, 0 goes out when the count is not yet
                    // known.
                    if (Byte.Value == '*') {
                        _PagePtr = 0;
                       
                        if (Pages != null)
                            CommInterface.Send((byte)((Pages.Value >> 8) & 255), (byte)((Pages.Value) & 255));
                        else
                            CommInterface.Send(0,0);                       

                    }
                    
                    // '!' requests the next page. '@' reports a checksum error and returns to
                    // Wait, where a new '>' restarts the upload from page 0.
                    if (Byte.Value == '!' || Byte.Value == '@') {

                        if (Byte.Value == '@') {
                            _ChangeState(eState.ErrorCRC);
                            _ChangeState(eState.Wait);
                        }
                        else {
                            _ResetTimeOut();
                            // SendPage returns true once every page is sent. The counter is still
                            // incremented afterwards.
                            if (SendPage())
                                _ChangeState(eState.Ready);
                            else
                                _ChangeState(eState.FlashProgress);
                            _PagePtr++;
                        }
                    }

                }

                // Called after every received byte, whatever it was.
                CommInterface.BufforClear();
            }

            
        }

        /// <summary>
        /// Only changes the state; nothing is sent to the device. In ErrorBreak no received byte
        /// triggers a step, so the state stays until the 8-second timeout moves it to Wait.
        /// </summary>
        public void Break() {
            _ChangeState(eState.ErrorBreak);
        }
        private void SendPageByte() {

        }
        
        /// <summary>
        /// A page frame is the two-byte page index (high byte first), the page bytes, and a
        /// one-byte sum of those bytes. After the last page it sends 0xFF, 0xFF instead and returns
        /// true.
        /// </summary>
        private bool SendPage() {
            if (_PagePtr >= Pages) {
                CommInterface.Send(0xFF, 0xFF);
                return true;
            }

            CommInterface.Send((byte)((_PagePtr >> 8) & 255), (byte)((_PagePtr) & 255));
            CommInterface.Send(_FlashData, _PagePtr*_PageSize.Value ,_PageSize.Value);
            // The sum wraps at 256, so page bytes 0xFF and 0x02 give 0x01.
            byte CRC = 0;
            for (int i = 0; i < _PageSize.Value; i++) {
                CRC += _FlashData[_PagePtr * _PageSize.Value + i];
            }
            CommInterface.Send(CRC);
            return false;
        }

        /// <summary>
        /// Each table is checked separately, and a later matching byte overwrites the value set by
        /// an earlier one.
        /// </summary>
        private void Decode(byte Byte) {
            if (Dict_FlashType.ContainsKey(Byte))
                _FlashType = Dict_FlashType[Byte];

            if (Dict_PageSize.ContainsKey(Byte))
                _PageSize = Dict_PageSize[Byte];

            if (Dict_BootSize.ContainsKey(Byte))
                _BootSize = Dict_BootSize[Byte];

            if (Dict_FlashSize.ContainsKey(Byte))
                _FlashSize = Dict_FlashSize[Byte];

            if (Dict_EEpromSize.ContainsKey(Byte))
                _EEpromSize = Dict_EEpromSize[Byte];
        }
        /// <summary>
        /// Clears before adding, so calling it again does not throw on duplicate keys.
        /// </summary>
        private void Init() {
            Dict_EEpromSize.Clear();
            Dict_EEpromSize.Add(0x2E, 512);
            Dict_EEpromSize.Add(0x2F, 512);
            Dict_EEpromSize.Add(0x30, 512);
            Dict_EEpromSize.Add(0x31, 512);
            Dict_EEpromSize.Add(0x32, 1024);
            Dict_EEpromSize.Add(0x33, 2048);
            Dict_EEpromSize.Add(0x34, 4096);

            Dict_FlashSize.Clear();
            Dict_FlashSize.Add(0x67, 1024);
            Dict_FlashSize.Add(0x68, 2048);
            Dict_FlashSize.Add(0x69, 4096);
            Dict_FlashSize.Add(0x6C, 8192);
            Dict_FlashSize.Add(0x6D, 16384);
            Dict_FlashSize.Add(0x6E, 32768);
            Dict_FlashSize.Add(0x6F, 65536);
            Dict_FlashSize.Add(0x70, 131072);
            Dict_FlashSize.Add(0x71, 262144);
            Dict_FlashSize.Add(0x72, 40960);

            Dict_BootSize.Clear();
            Dict_BootSize.Add(0x61, 128);
            Dict_BootSize.Add(0x62, 256);
            Dict_BootSize.Add(0x63, 512);
            Dict_BootSize.Add(0x64, 1024);
            Dict_BootSize.Add(0x65, 2048);
            Dict_BootSize.Add(0x66, 4096);

            Dict_PageSize.Clear();
            Dict_PageSize.Add(0x51, 32);
            Dict_PageSize.Add(0x52, 64);
            Dict_PageSize.Add(0x53, 128);
            Dict_PageSize.Add(0x54, 256);
            Dict_PageSize.Add(0x56, 512);

            Dict_FlashType.Clear();
            Dict_FlashType.Add(0x41, "Mega 8");
            Dict_FlashType.Add(0x42, "Mega 16");
            Dict_FlashType.Add(0x43, "Mega 64");
            Dict_FlashType.Add(0x44, "Mega 128");
            Dict_FlashType.Add(0x45, "Mega 32");
            Dict_FlashType.Add(0x46, "Mega 162");
            Dict_FlashType.Add(0x47, "Mega 169");
            Dict_FlashType.Add(0x48, "Mega8515");
            Dict_FlashType.Add(0x49, "Mega8535");
            Dict_FlashType.Add(0x4A, "Mega163");
            Dict_FlashType.Add(0x4B, "Mega323");
            Dict_FlashType.Add(0x4C, "Mega48");
            Dict_FlashType.Add(0x4D, "Mega88");
            Dict_FlashType.Add(0x4E, "Mega168");
            Dict_FlashType.Add(0x80, "Mega165");
            Dict_FlashType.Add(0x81, "Mega3250");
            Dict_FlashType.Add(0x82, "Mega6450");
            Dict_FlashType.Add(0x83, "Mega3290");
            Dict_FlashType.Add(0x84, "Mega6490");
            Dict_FlashType.Add(0x85, "Mega406");
            Dict_FlashType.Add(0x86, "Mega640");
            Dict_FlashType.Add(0x87, "Mega1280");
            Dict_FlashType.Add(0x88, "Mega2560");
            Dict_FlashType.Add(0x89, "MCAN128");
            Dict_FlashType.Add(0x8A, "Mega164");
            Dict_FlashType.Add(0x8B, "Mega328");
            Dict_FlashType.Add(0x8C, "Mega324");
            Dict_FlashType.Add(0x8D, "Mega325");
            Dict_FlashType.Add(0x8E, "Mega644");
            Dict_FlashType.Add(0x8F, "Mega645");
            Dict_FlashType.Add(0x90, "Mega1281");
            Dict_FlashType.Add(0x91, "Mega2561");
            Dict_FlashType.Add(0x92, "Mega2560");
            Dict_FlashType.Add(0x93, "Mega404");
            Dict_FlashType.Add(0x94, "MUSB1286");
            Dict_FlashType.Add(0x95, "MUSB1287");
            Dict_FlashType.Add(0x96, "MUSB162");
            Dict_FlashType.Add(0x97, "MUSB646");
            Dict_FlashType.Add(0x98, "MUSB647");
            Dict_FlashType.Add(0x99, "MUSB82");
            Dict_FlashType.Add(0x9A, "MCAN32");
            Dict_FlashType.Add(0x9B, "MCAN64");
            Dict_FlashType.Add(0x9C, "Mega329");
            Dict_FlashType.Add(0x9D, "Mega649");
            Dict_FlashType.Add(0x9E, "Mega256");

        }

        //ChangeState
        public event ChangeStateDelegate ChangeState;
        public delegate void ChangeStateDelegate(object sender, ChangeStateEventArgs args);
        /// <summary>
        /// Args are built before _State changes, so OldState is the previous state. Handlers run
        /// synchronously on the thread that called Tick or Break.
        /// </summary>
        private void _ChangeState(eState NewState) {
            ChangeStateEventArgs args = new ChangeStateEventArgs();
            args.OldState = _State;
            args.NewState = NewState;
            args.PagesCount = Pages == null ? 0 : Pages.Value;
            args.CurrentPage = _PagePtr;
         
            if (BootSize != null) {
                args.BootSize = BootSize.Value;
            }
            if (PageSize != null)
                args.PageSize = PageSize.Value;
            if (FlashSize != null)
                args.FlashSize = FlashSize.Value;
            if (EEpromSize != null)
                args.EEpromSize = EEpromSize.Value;
            args.FlashType = FlashType;

            _State = NewState;

          
            if (ChangeState != null) ChangeState(this, args);
        }

        private void _ResetTimeOut() {
            _TimeOut = DateTime.Now;
        }



        /// <summary>
        /// Zwraca plik flasha z
        /// </summary>
        private static cFlashFile Decode(byte[] B) {
            // Unpacks the package. Each zip entry fills one field by its file name, and fields
            // with no matching entry keep their defaults: null, or MinValue for Date.
            try {

                cFlashFile Out = new cFlashFile();

                MemoryStream memstr = new MemoryStream(B);
                ZipInputStream zipstr = new ZipInputStream(memstr);

                ZipEntry E;
                while ((E = zipstr.GetNextEntry()) != null) {
                    // Folder parts of the entry name are dropped, so entries in subfolders still
                    // match.
                    string Name = Path.GetFileName(E.Name);

                    MemoryStream MS = new MemoryStream();

                    // Reads the entry in 2048-byte chunks until Read returns 0.
                    byte[] data = new byte[2048];
                    int count = zipstr.Read(data, 0, data.Length);

                    while (count > 0) {
                        MS.Write(data, 0, count);
                        count = zipstr.Read(data, 0, data.Length);
                    }

                    // Unknown names are ignored. If a name appears twice, the later entry wins.
                    switch (Name) {
                        case "APP_NAME":
                            Out.Name = Encoding.UTF8.GetString(MS.ToArray());
                            break;
                        case "VERSION":
                            Out.version = new Version(Encoding.UTF8.GetString(MS.ToArray()));
                            break;
                        case "VER_PC":
                            Out.versionPC = new Version(Encoding.UTF8.GetString(MS.ToArray()));
                            break;
                        case "DESC":
                            Out.Description = Encoding.UTF8.GetString(MS.ToArray());
                            break;
                        case "DATE":
                            Out.Date = DateTime.Parse(Encoding.UTF8.GetString(MS.ToArray()));
                            break;
                        case "OUTPUT_CR.BIN":
                            
                            Out.Data = MS.ToArray();
                            break;
                    }
                }

                zipstr.Close();
                return Out;

            } catch {
            }
            // Reached when anything above throws, such as a damaged archive, text that is not a
            // valid version, or a date that does not parse.
            return null;
        }

        public static cFlashFile LoadFlash(byte[] data) {
            return Decode(data);
        }

        public static cFlashFile LoadFlashFile(String file) {
            return Decode(File.ReadAllBytes(file));
        }

        /// <summary>
        /// The whole download is held in memory. Network errors are not caught here and reach the
        /// caller; only unpacking failures turn into null.
        /// </summary>
        public static cFlashFile DownloadFlashFile(String file) {
            WebClient WC = new WebClient();
            byte[] Out = WC.DownloadData(file);

            WC.Dispose();
            return Decode(Out);
        }

        /// <summary>
        /// Uses the Hash from the version check to build the download address. FileName is copied
        /// over because Decode never sets it.
        /// </summary>
        public static cFlashFile DownloadNewFlashFile(string Info) {
            cFlashFile NFF = cFlash.CheckNewVersion();

            if (NFF != null) {
                string Link = "http://go.updates.example/link/" + NFF.Hash + "/" + Info;

                cFlashFile FF = cFlash.DownloadFlashFile(Link);
                if (FF != null)
                    FF.FileName = NFF.FileName;

                return FF;
            }

            return null;
        }

        public static cFlashFile CheckNewVersion() {
            return CheckNewVersion("");
        }

        public static cFlashFile CheckNewVersion(String info) {

            // Only a non-null result is reused, and only for 60 seconds after a successful check.
            if (_FF != null && _LastCheckNewVersion.AddSeconds(60) > DateTime.Now) {
                return _FF;
            }


            // The check runs on its own thread so that this call waits at most about 2 seconds,
            // polling every 100 ms.
            _Finish = false;
            Thread th = new Thread(new ParameterizedThreadStart(_CheckNewVersion));
            DateTime dt = DateTime.Now.AddSeconds(2);

            th.Start(info);
            while (_Finish == false && dt > DateTime.Now) {
                Thread.Sleep(100);
            }

            // A check still running after the wait is aborted.
            if (th.ThreadState == ThreadState.Running)
                th.Abort();

            // May be the previous result if the new check has not finished, or null after a failed
            // check.
            return _FF;           
        }

        /// <summary>
        /// Set only on success, so a failed check makes the caller wait the full 2 seconds.
        /// </summary>
        private static bool _Finish = false;
        private static void _CheckNewVersion(object o) {
            try {
                string info = (string)o;

                WebClient WC = new WebClient();

                // The address is built from the configured device hash, plus "/info" when info is
                // not empty.
                byte[] B = WC.DownloadData("http://go.updates.example/link/" + Static.mainConfig.Main.UpdateHashXmlDevice + (string.IsNullOrEmpty(info) ? "" : "/" + info));

                MemoryStream MS = new MemoryStream(B);
                XmlDocument XMLD = new XmlDocument();
                // Without a resolver, Load fetches no external DTDs or entities.
                XMLD.XmlResolver = null;

                XMLD.Load(MS);

                // Filled here and published whole, so a caller that stops waiting never gets it half
                // filled.
                cFlashFile FF = new cFlashFile();

                FF.Data = new byte[0];

                // Each field takes the first element with that tag. A missing element throws,
                // which clears the cache below.
                FF.FileName = XMLD.GetElementsByTagName("file")[0].InnerText;                
                FF.version = new Version(XMLD.GetElementsByTagName("version")[0].InnerText);
                FF.Name = XMLD.GetElementsByTagName("name")[0].InnerText;
                FF.Hash = XMLD.GetElementsByTagName("hash")[0].InnerText;
                FF.Date = DateTime.Parse(XMLD.GetElementsByTagName("date")[0].InnerText
                    );
                // The description arrives URL-encoded.
                FF.Description = HttpUtility.UrlDecode(XMLD.GetElementsByTagName("desc")[0].InnerText);
                
                

                // versionPC is optional. When it is missing or invalid, it falls back to 0.0.0.0.
                try {
                    FF.versionPC = new Version(XMLD.GetElementsByTagName("versionPC")[0].InnerText);
                }
                catch {
                    FF.versionPC = new Version("0.0.0.0");
                }

                WC.Dispose();

                // The result is published before _Finish, so a caller that sees _Finish set also
                // finds _FF filled.
                _FF = FF;
                _LastCheckNewVersion = DateTime.Now;
                _Finish = true;

            } catch {
                // Any failure clears the cached result, so the next call checks again.
                _FF = null;

            }


        }
    }
}
