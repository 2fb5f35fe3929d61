/*
 * Placeholder value with no payload: reading ignores input, writing yields a zero-length array,
 * display text is empty and ToString shows Empty.
 */
using System;

namespace norriNia.Data
{
    [Serializable]
    public class data_Empty : IBaseData
    {
        public data_Empty()
        { }

        #region IBaseData Members

        public void FromData(byte[] Data)
        {
        }

        public byte[] ToData()
        {
            return new byte[] {};
        }

        #endregion

        public override string ToString()
        {
            return "Empty";
        }
        public string ValueText
        {
            get { return ""; }
        }

        #region ICloneable Members

        /// <summary>
        /// It carries no state, so a fresh instance is a complete copy.
        /// </summary>
        public object Clone()
        {
            return new data_Empty();
        }

        #endregion
    }
}
