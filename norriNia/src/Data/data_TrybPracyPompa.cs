using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace norriNia.Data
{
    [Serializable]
    public class data_TrybPracyPompa : IBaseData, ICloneable
    {
        public eTrybPracyPompa TrybPracyPompa = eTrybPracyPompa.OFF;

        public data_TrybPracyPompa() { }
        public data_TrybPracyPompa(eTrybPracyPompa TrybPracyPompa)
        {
            this.TrybPracyPompa = TrybPracyPompa;
        }

        public void FromData(byte[] Data)
        {
            Int16 val = BitConverter.ToInt16(Data, 0);
            if (val >= 0 && val <= 2)
            {
                TrybPracyPompa = (eTrybPracyPompa)val;
            }
            else
            {
                TrybPracyPompa = eTrybPracyPompa.OFF;
            }
        }

        public byte[] ToData()
        {
            return new List<byte>
                           {
                               BitConverter.GetBytes((Int16)TrybPracyPompa)[0],
                               BitConverter.GetBytes((Int16)TrybPracyPompa)[1]
                           }.ToArray();
        }

        public object Clone()
        {
            return new data_TrybPracyPompa { TrybPracyPompa = TrybPracyPompa };
        }

        public string ValueText
        {
            get { return TrybPracyPompa.ToString(); }
        }

        public override string ToString()
        {
            return ValueText;
        }
    }

}
