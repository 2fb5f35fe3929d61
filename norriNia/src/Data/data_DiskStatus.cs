/*
 * Decodes a disk status reply of free space followed by total size. Each is an unsigned 32-bit
 * value.
 */
using System;

namespace norriNia.Data
{
    public class data_DiskStatus : IBaseData
    {
        public Int64 DiskSize = new Int64();
        public Int64 DiskFree = new Int64();

        #region IBaseData Members

        public void FromData(byte[] Data)
        {
            Int32 i = 0;

            // Free space comes first. Widening from UInt32 keeps values above 2^31 positive.
            DiskFree = BitConverter.ToUInt32(Data, i);
            i += 4;

            DiskSize = BitConverter.ToUInt32(Data, i);
            i += 4;
        }

        public byte[] ToData()
        {
            // Sends no request bytes.
            return new byte[] { };
        }

        public string ValueText
        {
            get
            {
                return "Size: " + DiskSize + ", Free: " + DiskFree;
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
            return new data_DiskStatus { DiskFree = DiskFree, DiskSize = DiskSize};
        }

        #endregion
    }
}
