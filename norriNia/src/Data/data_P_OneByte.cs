using System;

namespace norriNia.Data
{
    [Serializable]
    public class data_P_OneByte : IBaseData, ICloneable
    {
        public byte Value;
        public byte Default;

        public data_P_OneByte() { }
        public data_P_OneByte(byte Value)
        {
            this.Value = Value;
        }

        public void FromData(byte[] Data)
        {
            if (Data.Length != 1)
            {
                throw new Exception("Błąd !. Długość danych powinna wynosić 1 bajt.");
            }

            Value = Data[0];
        }

        public byte[] ToData()
        {
            return new byte[] { Value };
        }

        public override string ToString()
        {
            return "Wartość: " + Value.ToString();
        }

        public string ValueText
        {
            get { return Value.ToString(); }
        }


        public object Clone()
        {
            return new data_P_OneByte { Value = Value };
        }
    }
}
