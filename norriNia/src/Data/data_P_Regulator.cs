using System;

namespace norriNia.Data
{
    /// <summary>
    /// Tablica tygodniowa: 7 dni po 24 godziny, dla każdej godziny temperatura nocna lub dzienna,
    /// jeden bajt na godzinę (168 bajtów)
    /// </summary>
    [Serializable]
    public class data_P_Regulator : IBaseData, ICloneable
    {
        public eTempND[,] Value = new eTempND[7, 24];

        public data_P_Regulator() { }

        public void FromData(byte[] Data)
        {
            if (Data.Length != 168)
            {
                throw new Exception("Błąd !. Długość danych powinna wynosić 168 bajtów.");
            }

            for (int i = 0; i < Data.Length; i++)
            {
                Value[i / 24, i % 24] = Data[i] == 1 ? eTempND.TempDzienna : eTempND.TempNocna;
            }
        }

        public byte[] ToData()
        {
            byte[] ret = new byte[168];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = (byte)Value[i / 24, i % 24];
            }
            return ret;
        }

        public override string ToString()
        {
            return ValueText;
        }

        /// <summary>
        /// Each day as 24 letters, D for a day hour and N for a night hour.
        /// </summary>
        public string ValueText
        {
            get
            {
                string s = "";
                for (int i = 0; i < 168; i++)
                {
                    if (i > 0 && i % 24 == 0) s += " ";
                    s += Value[i / 24, i % 24] == eTempND.TempDzienna ? "D" : "N";
                }
                return s;
            }
        }

        public object Clone()
        {
            return new data_P_Regulator { Value = (eTempND[,])Value.Clone() };
        }
    }
}
