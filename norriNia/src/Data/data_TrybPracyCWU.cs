using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace norriNia.Data
{
    [Serializable]
    public class data_TrybPracyCWU : IBaseData, ICloneable
    {
        public eTrybPracyCWU TrybPracy;

        public data_TrybPracyCWU() { }
        public data_TrybPracyCWU(eTrybPracyCWU TrybPracy)
        {
            this.TrybPracy = TrybPracy;
        }

        public void FromData(byte[] Data)
        {
            short val = BitConverter.ToInt16(Data, 0);
            if (val >= 0 && val <= 4)
            {
                TrybPracy = (eTrybPracyCWU)val;
            }
            else
            {
                TrybPracy = eTrybPracyCWU.Normalna;
            }
        }

        public byte[] ToData()
        {
            return new List<byte>
                           {
                               BitConverter.GetBytes((short)TrybPracy)[0],
                               BitConverter.GetBytes((short)TrybPracy)[1]
                           }.ToArray();
        }


        public object Clone()
        {
            return new data_TrybPracyCWU { TrybPracy = TrybPracy };
        }

        public string ValueText
        {
            get { return TrybPracy.ToString(); }
        }
    }

}
