/*
 * Payload for reading one chunk of a device file. ToData builds the request as offset, byte count
 * and zero-terminated name, and FromData keeps the chunk that comes back.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace norriNia.Data
{
    public class data_DiskFile : cBaseData, IBaseData
    {
        /// <summary>
        /// Device path of the file to read.
        /// </summary>
        public String File = "\\";
        /// <summary>
        /// Chunk size requested from the device.
        /// </summary>
        public UInt16 Length = 512;
        public Int64 Index = 0;
        public Byte[] data;

        #region IBaseData Members

        public void FromData(byte[] Data)
        {
            data = (byte[])Data.Clone();
        }

        public byte[] ToData()
        {
            List<Byte> ret = new List<byte>();

            // Only the first four of the eight bytes BitConverter gives for Index are sent.
            ret.Add(BitConverter.GetBytes(Index)[0]);
            ret.Add(BitConverter.GetBytes(Index)[1]);
            ret.Add(BitConverter.GetBytes(Index)[2]);
            ret.Add(BitConverter.GetBytes(Index)[3]);

            // The byte count takes the two bytes BitConverter gives for the UInt16.
            ret.Add(BitConverter.GetBytes(Length)[0]);
            ret.Add(BitConverter.GetBytes(Length)[1]);

            StringToByte(ref ret, File, true);
            return ret.ToArray();
        }

        public string ValueText
        {
            get
            {
                return "File: " + File + ", Index: " + Index + ", Length: " + Length;
            }
        }

        public override string ToString()
        {
            return ValueText;
        }

        #endregion
        #region ICloneable Members

        /// <summary>
        /// Clone copies the received bytes, so the clone does not share the array.
        /// </summary>
        public object Clone()
        {
            return new data_DiskFile { File = File, Length = Length, Index = Index, data = data == null ? null : (byte[])data.Clone() };
        }

        #endregion

        
    }
}
