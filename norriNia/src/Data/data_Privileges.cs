using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace norriNia.Data
{
    [Serializable]
    public class data_Privileges : IBaseData, ICloneable
    {
        public ePrivileges Privileges;

        public data_Privileges() { }
        public void FromData(byte[] Data)
        {
            Int16 val = BitConverter.ToInt16(Data, 0);
            if (val >= 0 && val <= 2)
            {
                Privileges = (ePrivileges)val;
            }
            else
            {
                Privileges = ePrivileges.None;
            }
        }

        public byte[] ToData()
        {
            return new List<byte>
                           {
                               BitConverter.GetBytes((Int16)Privileges)[0],
                               BitConverter.GetBytes((Int16)Privileges)[1]
                           }.ToArray();
        }

        public object Clone()
        {
            return new data_Privileges { Privileges = Privileges };
        }

        public string ValueText
        {
            get { return Privileges.ToString(); }
        }

        public override string ToString()
        {
            return ValueText;
        }
    }
}
