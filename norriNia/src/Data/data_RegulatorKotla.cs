using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace norriNia.Data
{
    [Serializable]
    public class data_RegulatorKotla : IBaseData, ICloneable
    {
        public eRegulatorKotla ZadawanieTemp;

        public data_RegulatorKotla() { }
        public data_RegulatorKotla(eRegulatorKotla ZadawanieTemp)
        {
            this.ZadawanieTemp = ZadawanieTemp;
        }

        public void FromData(byte[] Data)
        {
            Int16 val = BitConverter.ToInt16(Data, 0);
            if (val >= 0 && val <= 3)
            {
                ZadawanieTemp = (eRegulatorKotla)val;
            }
            else
            {
                ZadawanieTemp = eRegulatorKotla.CO;
            }
        }

        public byte[] ToData()
        {
            return new List<byte>
                           {
                               BitConverter.GetBytes((Int16)ZadawanieTemp)[0],
                               BitConverter.GetBytes((Int16)ZadawanieTemp)[1]
                           }.ToArray();
        }

        public object Clone()
        {
            return new data_RegulatorKotla { ZadawanieTemp = ZadawanieTemp };
        }

        public string ValueText
        {
            get { return ZadawanieTemp.ToString(); }
        }

        public override string ToString()
        {
            return ValueText;
        }
    }

}
