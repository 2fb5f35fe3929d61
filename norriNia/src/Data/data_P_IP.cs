using System;
using System.Net;

namespace norriNia.Data
{
    [Serializable]
    public class data_P_IP : IBaseData, ICloneable
    {
        public IPAddress ipaddress = IPAddress.None;

        public data_P_IP() { }
        public data_P_IP(IPAddress ipaddress)
        {
            this.ipaddress = ipaddress;
        }

        public void FromData(byte[] Data)
        {
            if (Data.Length != 4)
            {
                throw new Exception("Błąd !. Długość danych powinna wynosić 8 bajtów.");
            }

            ipaddress = IPAddress.Parse(Data[0].ToString() + "." + Data[1] + "." + Data[2] + "." + Data[3]);
        }

        public byte[] ToData()
        {
            return ipaddress.GetAddressBytes();
        }

        public override string ToString()
        {
            return ipaddress.ToString();
        }

        public string ValueText
        {
            get { return ipaddress.ToString(); }
        }

        public object Clone()
        {
            return new data_P_IP { ipaddress = ipaddress };
        }
    }
}
