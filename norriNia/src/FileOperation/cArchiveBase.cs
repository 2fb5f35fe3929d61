/*
 * Reads the fixed header of an archive block of at least 64 bytes and keeps the whole array for
 * later parsing. Subclasses can use Byte3ToData to unpack 3-byte packed times.
 */
using System;
using System.Text;
using System.Windows.Forms;
using norriNia;

namespace norriNia.FileOperation
{
    public class cArchiveBase
    {
        public enum eArchiveType:byte
        {
            Analog = 1,
            Alarms = 2,
            ParamChanges = 3,
            Memory = 4,
            Status = 5,
            Bandwidth = 6,
            Access = 7
        }

        protected eArchiveType _ArchiveType;
        protected byte[] _data;
        protected Version _version;
        protected Version _DeviceVersion;
        protected DateTime _datetime;
        public Version FileVersion {get { return _version; }}
        public Version DeviceVersion { get { return _DeviceVersion; } }
        public DateTime FileDatetime { get { return _datetime; } }
        public byte[] Data { get { return _data; } }

        public cArchiveBase(byte[] data)
        {
            if (data.Length < 64)
                throw new System.Exception("Niekompletne dane !");
               
            _ArchiveType = (eArchiveType)data[0];
            _version = new Version(data[2].ToString() + "." + data[1].ToString() + ".0.0"); 
            // Bytes 3–5 hold the year offset from 2000, the month and the day; 24, 5, 7 yields the
            // date 2024-05-07.
            _datetime = DateTime.Parse((data[3] + 2000).ToString("0000") + "-" + data[4].ToString("00") + "-" + data[5].ToString("00") + " 00:00:00").Date;
            string deviceName = System.Text.Encoding.Default.GetString(data, 6, 16);
            // Throws if the 16-byte field has no NUL (IndexOf is -1) or if its text is not a valid
            // version.
            _DeviceVersion = new Version(deviceName.Substring(0, deviceName.IndexOf('\0')));
            _data = data;           
        }

        protected TimeSpan Byte3ToData(byte[] data, int index)
        {
            // Bytes {0x05, 0x30, 0x00} give packed 0x3005. The call below then builds
            // TimeSpan(days 0, hours 3, minutes 0, seconds 5).
            long packed = ((long)data[index + 2] << 16) | ((long)data[index + 1] << 8) | ((long)data[index + 0]);
            //XXHHHHHMMMMMMSSSSSS

            return new TimeSpan((int)((packed >> 17) & 0b11111), (int)((packed >> 12) & 0b11111), (int)((packed >> 6) & 0b111111), (int)((packed >> 0) & 0b111111));
        }
    }


}
