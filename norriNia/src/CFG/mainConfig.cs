/*
 * Holds the application's settings as plain public fields grouped into Main and Connection, and
 * copies them to and from an XmlConfig store. Load reads each value with the current field as the
 * fallback, so any key missing from the store keeps its initializer default. Save writes the
 * Connection and Main keys back; the Service values are only read. A separate list of saved
 * connections lives in its own file and is handled by LoadSpeedConnections and
 * SaveSpeedConnections. Load and Save both go through the stored cfg, so the instance needs the
 * XmlConfig constructor before either is called.
 */
using System;
using System.Collections.Generic;
using RenvaVik.Xml;

namespace norriNia.CFG
{
    public class mainConfig
    {
        //Fields:
        private XmlConfig cfg;

        public string AppDataPath;

        public sMain Main = new sMain();
        public sConnection Connection = new sConnection();

        [Serializable]
        public class sConnection: ICloneable, IComparable
        {
            public enum eConnectionType
            {
                RS232 = 0,
                HTTP = 1,
                Socket = 2
            }

            public eConnectionType ConnectionType = eConnectionType.RS232;
            public string ConnectionName = "<brak nazwy>";

            public string RS232_PortName = "COM1";
            public int RS232_PortSpeed = 115200;
            public bool RS232_EnableCachingOfFiles = true;

            public string ETH_Host = "127.0.0.1";
            public int ETH_Port = 32025;
            public int ETH_HTTPPort = 80;
            public string ETH_User = "admin";
            public string ETH_Pass = "admin";

            /// <summary>
            /// Raw stored value; FileDownloadPackSize clamps it on read, while Clone and
            /// IsTheSameAs use it unclamped.
            /// </summary>
            private int _FileDownloadPackSize = 512;

            public sConnection()
            {
            }

            public void SetETH_Host(string host)
            {
                if (!String.IsNullOrEmpty(host))
                    host = host.Replace("http://", "");
                this.ETH_Host = host;
            }

            /// <summary>
            /// Joins user and password with a colon and passes the result to Crypt.base64Encode;
            /// with the defaults the input is "admin:admin".
            /// </summary>
            public string ETHUserPassToBase64
            {
                get
                {
                    return RenvaVik.Functions.Crypt.base64Encode(ETH_User + ":" + ETH_Pass);
                }
            }

            /// <summary>
            /// The setter accepts any value, but the getter keeps the result between 64 and 512: a
            /// stored 1000 reads as 512, a stored 10 reads as 64, and a stored 256 reads as 256.
            /// </summary>
            public int FileDownloadPackSize
            {
                get
                {
                    if (this._FileDownloadPackSize > 512) return 512;
                    else if (this._FileDownloadPackSize < 64) return 64;
                    else return this._FileDownloadPackSize;
                }
                set
                {
                    this._FileDownloadPackSize = value;
                }
            }

            public override string ToString()
            {
                switch (ConnectionType)
                {
                    case eConnectionType.RS232: return "RS232, " + RS232_PortName;
                    case eConnectionType.HTTP: return "HTTP, " + ETH_Host + ":" + ETH_HTTPPort.ToString() + ", User:" + ETH_User;
                    case eConnectionType.Socket: return "Socket, " + ETH_Host + ":" + ETH_Port.ToString();
                    default:
                        return "????";
                }
            }

            /// <summary>
            /// Compares field by field and returns false at the first difference. The argument must
            /// not be null.
            /// </summary>
            public bool IsTheSameAs(sConnection Connections)
            {
                if (this.ConnectionType != Connections.ConnectionType) return false;
                if (this.RS232_PortName != Connections.RS232_PortName) return false;
                if (this.RS232_PortSpeed != Connections.RS232_PortSpeed) return false;
                if (this.RS232_EnableCachingOfFiles != Connections.RS232_EnableCachingOfFiles) return false;
                if (this.ETH_Host != Connections.ETH_Host) return false;
                if (this.ETH_HTTPPort != Connections.ETH_HTTPPort) return false;
                if (this.ETH_User != Connections.ETH_User) return false;
                if (this.ETH_Pass != Connections.ETH_Pass) return false;
                if (this._FileDownloadPackSize != Connections._FileDownloadPackSize) return false;
                return true;
            }

            /// <summary>
            /// Orders connections by ConnectionName. List.Sort in LoadSpeedConnections relies on
            /// this to sort the list alphabetically. The argument is cast directly, so an object of
            /// another type throws InvalidCastException.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.ConnectionName.CompareTo(((sConnection)obj).ConnectionName);
            }

            public object Clone()
            {
                // Makes a new instance with each field copied. The private pack size is copied
                // directly, so an out-of-range value stays unclamped in the copy.
                return new sConnection()
                {
                    ConnectionName = this.ConnectionName,
                    ConnectionType = this.ConnectionType,
                    ETH_HTTPPort = this.ETH_HTTPPort,
                    ETH_Host = this.ETH_Host,
                    ETH_Pass = this.ETH_Pass,
                    ETH_Port = this.ETH_Port,
                    ETH_User = this.ETH_User,
                    RS232_PortName = this.RS232_PortName,
                    RS232_PortSpeed = this.RS232_PortSpeed,
                    _FileDownloadPackSize = this._FileDownloadPackSize,
                    RS232_EnableCachingOfFiles = this.RS232_EnableCachingOfFiles
                };
            }
        }

        [Serializable]
        public class sSpeedConnectionList : Helpers.cSerializeBinnary<sSpeedConnectionList>
        {
            public List<sConnection> List = new List<sConnection>();

            public sSpeedConnectionList()
            {
            }
        }

        /// <summary>
        /// General application options. They are not part of the connection settings.
        /// </summary>
        public class sMain
        {
            public bool ServiceMode;
            public bool DebugMode;

            public bool ShowSplashScreen = true;
            public bool AutoCheckUpdates = true;
            private double _AutoCheckUpdatesFrequency = 60.0;
            /// <summary>
            /// The getter clamps the stored value to the range 60 to 1440. A stored 30 reads as 60,
            /// and a stored 2000 reads as 1440.
            /// </summary>
            public double AutoCheckUpdatesFrequency
            {
                get
                {
                    if (_AutoCheckUpdatesFrequency > 1440.0) return 1440.0;
                    else if (_AutoCheckUpdatesFrequency < 60.0) return 60.0;
                    else return this._AutoCheckUpdatesFrequency;
                }
                set
                {
                    this._AutoCheckUpdatesFrequency = value;
                }
            }
            /// <summary>
            /// Kept in memory only. LoadSpeedConnections and SaveSpeedConnections move it to and
            /// from its own file; Load and Save do not touch it.
            /// </summary>
            public sSpeedConnectionList SpeedConnectionList = new sSpeedConnectionList();
            public bool SaveWindowsPos = true;

            public string UpdateHashXmlDevice = "266751e96d30f7278084bdff85d459ab";
            public string UpdateHashXmlPC = "c51834c76efac13558c2aa54d6f22311";
            public string UpdateWWWXml = "a0ebc57b022721dc5434d0a17d42111f";
        }

        public class sArchive
        {
            public bool Active;
            public string File = "";
        }


        //Constructor:
        public mainConfig()
        {
        }
        /// <summary>
        /// Loads immediately, so the fields hold the stored values as soon as construction returns.
        /// </summary>
        public mainConfig(XmlConfig cfg)
        {
            this.cfg = cfg;
            Load(); 
        }

        /// <summary>
        /// Exposes the underlying store so other code can read or write keys that this class does
        /// not map.
        /// </summary>
        public XmlConfig CFG
        {
            get
            {
                return cfg;
            }
        }


        //Functions:
        private int MinMax(int Value, int Min, int Max)
        {
            if (Value > Max) return Max;
            if (Value < Min) return Min;
            return Value;
        }
        private double MinMax(double Value, double Min, double Max)
        {
            if (Value > Max) return Max;
            if (Value < Min) return Min;
            return Value;
        }

        public void Load()
        {
            try
            {
                // The enum is stored as its integer value; Save writes the same cast. Each default
                // argument is the field's current value, so a missing key leaves the field as it
                // was.
                this.Connection.ConnectionType = (sConnection.eConnectionType)cfg.GetValue("Connection", "ConnectionType", (int)Connection.ConnectionType);
                this.Connection.RS232_PortName = cfg.GetValue("Connection", "RS232_PortName", Connection.RS232_PortName);
                this.Connection.RS232_PortSpeed = cfg.GetValue("Connection", "RS232_PortSpeed", Connection.RS232_PortSpeed);
                // Goes through the property on both sides: the fallback passed in is already
                // clamped, and the value read back is clamped again on the next read.
                this.Connection.FileDownloadPackSize = cfg.GetValue("Connection", "FileDownloadPackSize", Connection.FileDownloadPackSize);
                // This key is read from the "Main" section, not from "Connection".
                this.Connection.RS232_EnableCachingOfFiles = cfg.GetValue("Main", "RS232_EnableCachingOfFiles", Connection.RS232_EnableCachingOfFiles);
                this.Connection.ETH_Host = cfg.GetValue("Connection", "ETH_Host", Connection.ETH_Host);
                this.Connection.ETH_Port = cfg.GetValue("Connection", "ETH_Port", Connection.ETH_Port);
                this.Connection.ETH_HTTPPort = cfg.GetValue("Connection", "ETH_HTTPPort", Connection.ETH_HTTPPort);
                this.Connection.ETH_User = cfg.GetValue("Connection", "ETH_User", Connection.ETH_User);
                this.Connection.ETH_Pass = cfg.GetValue("Connection", "ETH_Pass", Connection.ETH_Pass);

                this.Main.ShowSplashScreen = cfg.GetValue("Main", "ShowSplashScreen", Main.ShowSplashScreen);
                this.Main.AutoCheckUpdates = cfg.GetValue("Main", "AutoCheckUpdates", Main.AutoCheckUpdates);
                this.Main.AutoCheckUpdatesFrequency = cfg.GetValue("Main", "AutoCheckUpdatesFrequency", Main.AutoCheckUpdatesFrequency);
                this.Main.SaveWindowsPos = cfg.GetValue("Main", "SaveWindowsPos", Main.SaveWindowsPos);

                // CreateIfMissing is switched off only around the three Service reads and switched
                // back on afterwards.
                cfg.CreateIfMissing = false;
                this.Main.UpdateHashXmlDevice = cfg.GetValue("Service", "UpdateHashXmlDevice", Main.UpdateHashXmlDevice);
                this.Main.UpdateHashXmlPC = cfg.GetValue("Service", "UpdateHashXmlPC", Main.UpdateHashXmlPC);
                this.Main.UpdateWWWXml = cfg.GetValue("Service", "UpdateWWWXml", Main.UpdateWWWXml);
                cfg.CreateIfMissing = true;
            }
            catch { return; }
        }

        public void Save()
        {
            // An empty host is replaced by the loopback address before saving, so Save also
            // changes the in-memory field.
            if (String.IsNullOrEmpty(this.Connection.ETH_Host)) this.Connection.ETH_Host = "127.0.0.1";
            cfg.SetValue("Connection", "ConnectionType", (int)this.Connection.ConnectionType);
            cfg.SetValue("Connection", "RS232_PortName", this.Connection.RS232_PortName);
            cfg.SetValue("Connection", "RS232_PortSpeed", this.Connection.RS232_PortSpeed);
            // Writes the clamped property value, so an out-of-range stored value is saved within
            // 64 to 512.
            cfg.SetValue("Connection", "FileDownloadPackSize", Connection.FileDownloadPackSize);
            cfg.SetValue("Connection", "ETH_Host", this.Connection.ETH_Host);
            cfg.SetValue("Connection", "ETH_Port", this.Connection.ETH_Port);
            cfg.SetValue("Connection", "ETH_HTTPPort", this.Connection.ETH_HTTPPort);
            cfg.SetValue("Connection", "ETH_User", this.Connection.ETH_User);
            cfg.SetValue("Connection", "ETH_Pass", this.Connection.ETH_Pass);

            cfg.SetValue("Main", "ShowSplashScreen", Main.ShowSplashScreen);
            cfg.SetValue("Main", "AutoCheckUpdates", Main.AutoCheckUpdates);
            cfg.SetValue("Main", "AutoCheckUpdatesFrequency", Main.AutoCheckUpdatesFrequency);
            cfg.SetValue("Main", "SaveWindowsPos", Main.SaveWindowsPos);
        }

        /// <summary>
        /// If the file does not exist, the current list is left untouched. A loaded list is sorted
        /// by ConnectionName through sConnection.CompareTo.
        /// </summary>
        public void LoadSpeedConnections(string File)
        {
            if (System.IO.File.Exists(File))
            {
                Main.SpeedConnectionList = Helpers.cSerializeBinnary<sSpeedConnectionList>.LoadFromFile(File);
                Main.SpeedConnectionList.List.Sort();
            }
        }

        /// <summary>
        /// Deletes any existing file first, then writes the whole list as a new file.
        /// </summary>
        public void SaveSpeedConnections(string File)
        {
            if (System.IO.File.Exists(File))
            {
                System.IO.File.Delete(File);
            }

            Main.SpeedConnectionList.SaveToFile(File);
        }

    }
}
