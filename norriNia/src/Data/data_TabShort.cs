using System;
using System.Collections.Generic;

namespace norriNia.Data
{
    /// <summary>
    /// Tablica wartości short, po dwa bajty (little-endian) na wartość
    /// </summary>
    [Serializable]
    public class data_TabShort : IBaseData, ICloneable
    {
        public short[] Value = new short[0];

        public data_TabShort() { }
        public data_TabShort(short[] Value)
        {
            this.Value = Value;
        }

        public void FromData(byte[] Data)
        {
            if (Data.Length % 2 != 0)
            {
                throw new Exception("Błąd !. Długość danych powinna być parzysta.");
            }

            Value = new short[Data.Length / 2];
            for (int i = 0; i < Value.Length; i++)
            {
                Value[i] = BitConverter.ToInt16(Data, i * 2);
            }
        }

        public byte[] ToData()
        {
            List<byte> ret = new List<byte>();
            for (int i = 0; i < Value.Length; i++)
            {
                ret.AddRange(BitConverter.GetBytes(Value[i]));
            }
            return ret.ToArray();
        }

        public override string ToString()
        {
            return ValueText;
        }

        public string ValueText
        {
            get { return string.Join("; ", Value); }
        }

        public object Clone()
        {
            return new data_TabShort { Value = (short[])Value.Clone() };
        }
    }
}
