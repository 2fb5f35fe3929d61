using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace norriNia.Data
{
    [Serializable]
    public class data_RegulatorWew : IBaseData, ICloneable
    {
        public eRegulatorWew RegulatorWew;

        public data_RegulatorWew() { }
        public data_RegulatorWew(eRegulatorWew RegulatorWew)
        {
            this.RegulatorWew = RegulatorWew;
        }

        public void FromData(byte[] Data)
        {
            Int16 val = BitConverter.ToInt16(Data, 0);
            if (val >= 0 && val <= 3)
            {
                RegulatorWew = (eRegulatorWew)val;
            }
            else
            {
                RegulatorWew = eRegulatorWew.OFF;
            }
        }

        public byte[] ToData()
        {
            return new List<byte>
                           {
                               BitConverter.GetBytes((Int16)RegulatorWew)[0],
                               BitConverter.GetBytes((Int16)RegulatorWew)[1]
                           }.ToArray();
        }

        public object Clone()
        {
            return new data_RegulatorWew { RegulatorWew = RegulatorWew };
        }

        public string ValueText
        {
            get { return RegulatorWew.ToString(); }
        }

        public override string ToString()
        {
            return ValueText;
        }
    }

}
