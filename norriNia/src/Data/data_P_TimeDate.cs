using System;
using System.Collections.Generic;
using System.Linq;

namespace norriNia.Data
{
    public class data_P_TimeDate : IBaseData, ICloneable
    {
        public DateTime DateAndTime = DateTime.Now;

        public data_P_TimeDate() { }
        public data_P_TimeDate(DateTime DateAndTime)
        {
            this.DateAndTime = DateAndTime;
        }

        public void FromData(byte[] Data)
        {
            if (Data.Length != 6)
            {
                throw new Exception("Błąd !. Długość danych powinna wynosić 8 bajtów.");
            }

            if (!DateTime.TryParse(
                (2000 + Data[0]).ToString("0000") + "-" +
                Data[1].ToString("00") + "-" +
                Data[2].ToString("00") + " " +
                Data[3].ToString("00") + ":" +
                Data[4].ToString("00") + ":" +
                Data[5].ToString("00"), out DateAndTime))
            {

                DateAndTime = DateTime.MinValue;
            }
        }

        public byte[] ToData()
        {
            return new List<byte>
                           {
                               (byte)(DateAndTime.Year - 2000),
                               (byte)DateAndTime.Month,
                               (byte)DateAndTime.Day,
                               (byte)DateAndTime.Hour,
                               (byte)DateAndTime.Minute,
                               (byte)DateAndTime.Second
                           }.ToArray();
        }

        public override string ToString()
        {
            return DateAndTime.ToString("HH:mm:ss, dd MMM yyyy");
        }

        public string ValueText
        {
            get { return DateAndTime.ToString("HH:mm:ss, dd MMM yyyy"); }
        }


        public object Clone()
        {
            return new data_P_TimeDate { DateAndTime = DateAndTime };
        }
    }
}
