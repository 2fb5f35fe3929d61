using System;

namespace norriNia.Data
{
    [Serializable]
    public class data_MacAddress : IBaseData, ICloneable
    {
        public byte[] MacAddress = new byte[6];

        public data_MacAddress() { }
        public data_MacAddress(byte[] MacAddress)
        {
            if (MacAddress.Length != 6)
            {
                throw new Exception("Błąd. Mac address powinień mieć długość 6 bajtów");
            }

            this.MacAddress = (byte[])MacAddress.Clone();
        }

        public static bool TryParse(string s, out data_MacAddress MacAddress)
        {
            MacAddress = null;
            string str = s.Replace("-", "").Replace(":", "");

            if (str.Length != 12)
                return false;

            byte[] data = new byte[6];
            try
            {
                for (int a = 0; a < 6; a++)
                {
                    data[a] = Convert.ToByte(str[a * 2] + "" + str[a * 2 + 1], 16);
                }
            }
            catch (FormatException)
            {
                return false;
            }
            MacAddress = new data_MacAddress(data);

            return true;
        }

        public void FromData(byte[] Data)
        {
            if (Data.Length != 6)
            {
                throw new Exception("Błąd. Mac address powinień mieć długość 6 bajtów");
            }
            MacAddress = (byte[])Data.Clone();

        }

        public byte[] ToData()
        {
            return MacAddress;
        }

        public override string ToString()
        {
            return BitConverter.ToString(MacAddress).Replace("-", ":");
        }

        public string ValueText
        {
            get { return ToString(); }
        }

        public object Clone()
        {
            norriNia.Data.data_MacAddress mac = new data_MacAddress();
            mac.MacAddress = (byte[])MacAddress.Clone();
            return mac;
        }
    }
}
