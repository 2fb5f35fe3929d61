using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace norriNia.Data
{
    [Serializable]
    public class data_P_short : Helpers.cSerializeXML<data_P_short>, IBaseData, ICloneable
    {
        public short Value;

        [XmlIgnore]
        public short Default;

        [XmlIgnore]
        public short Minimum = -32768;

        [XmlIgnore]
        public short Maximum = 32767;

        public data_P_short() { }
        public data_P_short(short Value)
        {
            this.Value = Value;
        }

        [XmlIgnore]
        public short ValueSafe
        {
            get
            {
                if (Value > Maximum)
                {
                    return Maximum;
                }
                if (Value < Minimum)
                {
                    return Minimum;
                }
                return Value;
            }
        }

        public void FromData(byte[] Data)
        {
            if (Data.Length == 8)
            {
                Value = BitConverter.ToInt16(Data, 0);
                Minimum = BitConverter.ToInt16(Data, 2);
                Maximum = BitConverter.ToInt16(Data, 4);
                Default = BitConverter.ToInt16(Data, 6);

                if (Value < Minimum) Value = Minimum;
                if (Value > Maximum)
                {
                    Value = Maximum;
                }
            }
            else if (Data.Length == 2)
            {
                Value = BitConverter.ToInt16(Data, 0);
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
                               BitConverter.GetBytes(Value)[0],
                               BitConverter.GetBytes(Value)[1]
                           }.ToArray();
        }

        public override string ToString()
        {
            return
                "Wartość: " + Value.ToString() +
                ", Min: " + Minimum.ToString() +
                ", Max: " + Maximum.ToString() +
                ", Def: " + Default.ToString();
        }

        public string ValueText
        {
            get { return Value.ToString(); }
        }

        public object Clone()
        {
            return new data_P_short { Value = Value, Minimum = Minimum, Maximum = Maximum, Default = Default };
        }
    }
}
