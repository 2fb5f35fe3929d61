/*
 * Format command payload. Its body is always the fixed bytes 0xAA 0x55, it has no fields, and
 * replies are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace norriNia.Data
{
    public class data_Format : cBaseData, IBaseData
    {
        #region IBaseData Members

        public void FromData(byte[] Data)
        {
           
        }

        public byte[] ToData()
        {
            return new List<Byte>{0xAA,0x55}.ToArray();
        }

        public string ValueText
        {
            get {return "Format";}
        }
        #endregion
        public override string ToString()
        {
            return ValueText;
        }

        #region ICloneable Members

        public object Clone()
        {
            return new data_Format ();
        }

        #endregion
    }
}
