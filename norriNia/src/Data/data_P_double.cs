/*
 * Decimal parameter carried as signed 16-bit values in tenths, with an optional range and default
 * read from the controller. FromData accepts either the full 8-byte record or a bare 2-byte value,
 * while ToData writes back only the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace norriNia.Data
{
    [Serializable]
    public class data_P_double : IBaseData
    {
        public double Value = 0;
        public double Default = 0;
        public double Minimum = double.MinValue;
        public double Maximum = double.MaxValue;

        public data_P_double() { }

        public data_P_double(double Value)
        {
            this.Value = Value;
        }

        /// <summary>
        /// Value clamped into Minimum..Maximum; for example, 95.5 with Maximum 90.0 yields 90.0.
        /// </summary>
        public double ValueSafe
        {
            get
            {
                if (Value > Maximum) return Maximum;
                if (Value < Minimum) return Minimum;
                return Value;
            }
        }
        
        #region IBaseData Members

        public void FromData(byte[] Data)
        {
            // Eight bytes hold value, minimum, maximum and default as Int16 in tenths, in that
            // order and in machine byte order. On a little-endian machine, bytes 2A 01 give 298 /
            // 10 = 29.8.
            if (Data.Length == 8)
            {
                Value = BitConverter.ToInt16(Data, 0) / 10d;
                Minimum = BitConverter.ToInt16(Data, 2) / 10d;
                Maximum = BitConverter.ToInt16(Data, 4) / 10d;
                Default = BitConverter.ToInt16(Data, 6) / 10d;
            }
            else if (Data.Length == 2)
            {
                Value = BitConverter.ToInt16(Data, 0) / 10d;

                Minimum = double.MinValue;
                Maximum = double.MaxValue;
            }
            else throw new Exception("Błąd !. Długość danych powinna wynosić 8 lub 2 bajty.");
        }

        public byte[] ToData()
        {
            var Tmp = new List<byte>();
            
            // Scaling and then casting truncates toward zero, so 29.86 becomes 298. Only these two
            // bytes are written, never the limits.
            Tmp.Add(BitConverter.GetBytes((Int16)(Value * 10))[0]);
            Tmp.Add(BitConverter.GetBytes((Int16)(Value * 10))[1]);

            return Tmp.ToArray();
        }

        #endregion

        public override string ToString()
        {
            return "Wartość: " + Value.ToString() + ", Min: " + Minimum.ToString() + ", Max: " + Maximum.ToString() + ", Def: " + Default.ToString();
        }

        #region ICloneable Members

        public object Clone()
        {
            return new data_P_double() { Value = Value, Minimum = Minimum, Maximum = Maximum, Default = Default };
        }

        #endregion


        public string ValueText
        {
            get { return Value.ToString("0.0"); }
        }
    }
}
