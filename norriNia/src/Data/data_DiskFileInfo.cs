/*
 * Decodes a file-info reply: a 4-byte size, a date word and a time word in FAT packed form, then
 * an attribute byte at offset 8.
 */
using System;

namespace norriNia.Data
{
    public class data_DiskFileInfo : cBaseData, IBaseData
    {
        public Int64 FileSize;
        public byte FileAttribute;
        public DateTime FileDateTime = DateTime.MinValue;

        #region IBaseData Members

        public void FromData(byte[] Data)
        {
            int i = 0;
            //    |62dc0002:0000: 2400 0000 0000 0518 cf5c  

            FileSize = BitConverter.ToUInt32(Data, i);
            i += 4;

            String dt = "";
            // Date word: year is 1980 plus the top seven bits, month is bits 5–8, day is the low
            // five bits.
            dt += (1980 + ((BitConverter.ToUInt16(Data, i) >> 9) & 0x7F)).ToString("0000") + "-" + ((BitConverter.ToUInt16(Data, i) >> 05) & 0x0F).ToString("00") + "-" + ((BitConverter.ToUInt16(Data, i) & 0x1F)).ToString("00");
            i += 2;

            // The time word is read at fixed offset 6, which is where i stands. Seconds are stored
            // halved, so a field of 15 gives 30 seconds.
            dt += " " + ((BitConverter.ToUInt16(Data, 0x06) >> 11) & 0x1F).ToString("00") + ":" + ((BitConverter.ToUInt16(Data, 0x06) >> 05) & 0x3F).ToString("00") + ":" + (((BitConverter.ToUInt16(Data, 0x06) & 0x1F)) * 2).ToString("00");
            i += 2;
            // An unparsable value, such as a zero month, leaves FileDateTime at DateTime.MinValue.
            DateTime.TryParse(dt, out FileDateTime);
            FileAttribute = Data[i];
            i++;
        }

        public byte[] ToData()
        {
            return new byte[] { };
        }

        public string ValueText
        {
            get
            {
                // Shows only the size.
                return "Size: " + FileSize;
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
            return new data_DiskFileInfo { FileSize = FileSize, FileAttribute = FileAttribute, FileDateTime = FileDateTime };
        }

        #endregion
    }
}
