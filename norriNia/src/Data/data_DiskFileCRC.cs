/*
 * Reply payload that holds a file's one-byte CRC. It has no request bytes of its own.
 */
using System;

namespace norriNia.Data
{
    public class data_DiskFileCRC : cBaseData, IBaseData
    {
        public Byte CRC8;

        #region IBaseData Members

        public void FromData(byte[] Data)
        {
            // Only the first byte is read; an empty reply throws.
            CRC8 = Data[0];
        }

        public byte[] ToData()
        {
            return new byte[] { };
        }

        public string ValueText
        {
            get
            {
                return "CRC8: " + CRC8.ToString();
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
            return new data_DiskFileCRC { CRC8 = CRC8 };
        }

        #endregion
    }
}
