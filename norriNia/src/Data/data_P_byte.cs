using System;
using System.Collections.Generic;
using System.Linq;

namespace norriNia.Data
{
    [Serializable]
    public class data_P_byte : IBaseData, ICloneable
    {
        public byte Value;

        [System.Xml.Serialization.XmlIgnore]
        public byte Minimum;

        [System.Xml.Serialization.XmlIgnore]
        public byte Default;

        [System.Xml.Serialization.XmlIgnore]
        public byte Maximum = 255;

        public data_P_byte() { }
        public data_P_byte(byte Value)
        {
            this.Value = Value;
        }

        public void FromData(byte[] Data)
        {
            if (Data.Length != 4)
            {
                throw new Exception("Błąd !. Długość danych powinna wynosić 8 bajtów.");
            }

            Value = Data[0];
            Minimum = Data[1];
            Maximum = Data[2];
            Default = Data[3];
        }

        public byte[] ToData()
        {
            return new List<byte>
                           {
                               Value
                                   
                           }.ToArray();
        }

        public override string ToString()
        {
            return 
                "Wartość: "+Value.ToString()+
                ", Min: "+Minimum.ToString()+
                ", Max: "+Maximum.ToString()+
                ", Def: "+Default.ToString();
        }

        public string ValueText
        {
            get { return Value.ToString(); }
        }


        public object Clone()
        {
            return new data_P_byte { Value = Value, Minimum = Minimum, Maximum = Maximum, Default = Default };
        }
    }
}
