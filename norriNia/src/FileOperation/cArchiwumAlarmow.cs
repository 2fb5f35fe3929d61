using System;
using System.Collections.Generic;

namespace norriNia.FileOperation
{
    public class cArchiwumAlarmow : cArchiveBase
    {
        public struct eData
        {
            public DateTime Time;
            public Int32 AlarmState;
            public Byte EventState;

            public override string ToString() {
                return Time.ToString("HH:mm:ss") + " : "+AlarmState.ToString();
            }
        }

        List<eData> list = new List<eData>();

        public cArchiwumAlarmow(byte[] data):base(data) {

            if (_ArchiveType != eArchiveType.Alarms) {
                throw new Exception("Nie odpowiedni typ danych !");
            }
            
            if (FileVersion == new Version("0.1.0.0")) {
                Parse();
            }
            else {
                throw new Exception("Nieobsługiwana wersja pliku: " + FileVersion.ToString());
            }
        }
        private void Parse() {
            list.Clear();


            // Records are 8 bytes each, starting at offset 0x40: three time bytes, a four-byte
            // alarm state and one event byte. Only whole records are read, so with 0x54 bytes the
            // loop takes 0x40 and 0x48, then stops at 0x50 because 0x57 is past the end.
            for (int i = 0x40; i + 7 < _data.Length; i+=8) {
                eData d = new eData();

                // Subtracting the day of the month steps back to the last day of the previous
                // month, keeping the header's time of day, before the decoded offset is added.
                d.Time = _datetime.AddDays(-_datetime.Day) +  Byte3ToData(_data, i);
                d.AlarmState = BitConverter.ToInt32(_data,i+3);
                d.EventState = _data[i + 7];

                list.Add(d);
            }

        }
        public int Count {
            get {
                return list.Count;
            }
        }
        public eData this[int index] {
            get {
                return list[index];
            }
        }

        /// <summary>
        /// Hides the base method. The year is padded to four digits and the month to two, with
        /// forward slashes, while GetFileNameLocal builds the same path with backslashes.
        /// </summary>
        public new static string GetFileName(DateTime dt) {
            return "/arch/" + dt.Year.ToString("0000") + "/" + dt.Month.ToString("00") + "/alarms.dat";
        }
        public new static string GetFileNameLocal(DateTime dt) {
            return "arch\\" + dt.Year.ToString("0000") + "\\" + dt.Month.ToString("00") + "\\alarms.dat";
        }
    }
}
