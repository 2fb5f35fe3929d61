using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace norriNia.Data
{
    [Serializable]
    public class data_TrybPracy : IBaseData, ICloneable
    {
        public eTrybPracy TrybPracy = eTrybPracy.TrybAutomatyczny;
        public data_TrybPracy() { }
        public data_TrybPracy(eTrybPracy TrybPracy)
        {
            this.TrybPracy = TrybPracy;
        }

        public void FromData(byte[] Data)
        {
            Int16 val = BitConverter.ToInt16(Data, 0);
            if (val >= 0 && val <= 1)
            {
                TrybPracy = (eTrybPracy)val;
            }
            else
            {
                TrybPracy = eTrybPracy.TrybAutomatyczny;
            }
        }

        public byte[] ToData()
        {
            return new List<byte>
                           {
                               BitConverter.GetBytes((Int16)TrybPracy)[0],
                               BitConverter.GetBytes((Int16)TrybPracy)[1]
                           }.ToArray();
        }

        public object Clone()
        {
            return new data_TrybPracy { TrybPracy = TrybPracy };
        }

        public string ValueText
        {
            get { return enumText.eTrybPracyToString(TrybPracy); }
        }
    }

}
