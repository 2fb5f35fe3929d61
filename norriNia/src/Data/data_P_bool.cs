using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace norriNia.Data
{
    [Serializable]
    public class data_P_bool : IBaseData, ICloneable
    {
        public bool Value;

        [System.Xml.Serialization.XmlIgnore]
        public bool Default;

        public data_P_bool() { }
        public data_P_bool(bool Value)
        {
            this.Value = Value;
        }

        public void FromData(byte[] Data)
        {
            if (Data.Length == 8)
            {
                Value = BitConverter.ToInt16(Data, 0) == 1;
                Default = BitConverter.ToInt16(Data, 6) == 1;
            }
            else if (Data.Length == 2)
            {
                Value = BitConverter.ToInt16(Data, 0) == 1;
            }
            else
            {
                throw new Exception("Błąd !. Długość danych powinna wynosić 2 lub 8 bajtów.");
            }
        }

        public byte[] ToData()
        {
            return new List<byte>
                           {
                               BitConverter.GetBytes(Value ? 1 : 0)[0],
                               BitConverter.GetBytes(Value ? 1 : 0)[1]
                           }.ToArray();
        }

        public override string ToString()
        {
            return "Wartość: " + (Value ? "Tak" : "Nie") + ", Def: " + (Default ? "Tak" : "Nie");
        }

        public object Clone()
        {
            return new data_P_bool { Value = Value, Default = Default };
        }



        public string ValueText
        {
            get { return (Value ? "Tak" : "Nie"); }
        }

        public string JM
        {
            get { return "";  }
        }
    }
}
