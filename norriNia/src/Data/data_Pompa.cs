using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace norriNia.Data
{
    [Serializable]
    public class data_Pompa : IBaseData, ICloneable
    {
        public eTypPompa TypPompy;
        public data_Pompa() { }
        public data_Pompa(eTypPompa TypPompy)
        {
            this.TypPompy = TypPompy;
        }

        public void FromData(byte[] Data)
        {
            Int16 val = BitConverter.ToInt16(Data, 0);
            if (val >= 0 && val <= 2)
            {
                TypPompy = (eTypPompa)val;
            }
            else
            {
                TypPompy = eTypPompa.Mieszajaca;
            }
        }

        public byte[] ToData()
        {
            return new List<byte>
                           {
                               BitConverter.GetBytes((Int16)TypPompy)[0],
                               BitConverter.GetBytes((Int16)TypPompy)[1]
                           }.ToArray();
        }

        public object Clone()
        {
            return new data_Pompa { TypPompy = TypPompy };
        }

        public string ValueText
        {
            get { return TypPompy.ToString(); }
        }
    }

}
