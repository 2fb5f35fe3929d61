/*
 * Payload carrying a device file name, sent as zero-terminated bytes. cFileDownloader sends it
 * with its file-info and CRC requests. Replies are ignored.
 */
using System;
using System.Collections.Generic;

namespace norriNia.Data
{
    public class data_DiskFileName : cBaseData, IBaseData
    {
        public String FileName = "";

        public data_DiskFileName()
        { 
        
        }

        /// <summary>
        /// Sets the name that ToData will encode.
        /// </summary>
        public data_DiskFileName(String FileName)
        {
            this.FileName = FileName;
        }
        #region IBaseData Members

        /// <summary>
        /// No reply fields to decode.
        /// </summary>
        public void FromData(byte[] Data)
        {
            
        }

        public byte[] ToData()
        {
            List<Byte> ret = new List<byte>();
            StringToByte(ref ret, FileName, true);
            return ret.ToArray();
        }

        public string ValueText
        {
            get
            {
                return FileName;
            }
        }

        public override string ToString()
        {
            return ValueText;
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return new data_DiskFileName { FileName = FileName };
        }

        #endregion
    }
}
