using System;

namespace norriNia.FileOperation
{
    public class cArchiveMemory : cArchiveBase
    {
        private cArchiveChanges.cParams[] _Params;
        public cArchiveMemory(byte[] data) : base(data)
        {
            if (this._ArchiveType != eArchiveType.Memory)
            {
                throw new Exception("To nie jest odpowiedni typ pliku !");
            }

            if (this.FileVersion == new Version("0.1.0.0"))
            {
                Parse();
            }
            else
            {
                throw new Exception("Nieobsługiwana wersja pliku: " + FileVersion.ToString());
            }
        }

        public cArchiveChanges.cParams[] Params{ get { return this._Params; } }
        private void Parse()
        {
            // Parameter offsets count from byte 64, after the header.
            int index = 64;
            this._Params = cArchiveChanges.GetList(DeviceVersion);
            for (int i = 0; i < this._Params.Length; i++)
            {
                _Params[i].Value = _Params[i].GetBaseData();
                // A slice that runs past the data, or a value that fails to decode, leaves that
                // parameter as GetBaseData created it.
                try
                {
                    byte[] b = norriNia.Data.cBaseData.Cut(_data, index + _Params[i].index, _Params[i].DataLength);
                    _Params[i].Value.FromData(b);
                }
                catch (Exception)
                {
                }
            }

        }

        public static string GetFileName(DateTime dt)
        {
            // Month and day are zero-padded, so day 5 gives "memory05.dat".
            return "/arch/" + dt.Year.ToString("0000") + "/" + dt.Month.ToString("00") + "/memory" + dt.Day.ToString("00") + ".dat";
        }

        /// <summary>
        /// Same layout as GetFileName with backslashes and no leading separator, so the path is
        /// relative to the current directory.
        /// </summary>
        public static string GetFileNameLocal(DateTime dt)
        {
            return "arch\\" + dt.Year.ToString("0000") + "\\" + dt.Month.ToString("00") + "\\memory" + dt.Day.ToString("00") + ".dat";
        }
    }
}
