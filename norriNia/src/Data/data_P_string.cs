using System;
using System.Text;

namespace norriNia.Data
{
    [Serializable]
    public class data_P_string : IBaseData, ICloneable
    {
        public string Value = "";

        public data_P_string() { }
        public data_P_string(string Value)
        {
            this.Value = Value;
        }

        public void FromData(byte[] Data)
        {
            Value = Encoding.UTF8.GetString(Data);
        }

        public byte[] ToData()
        {
            UTF8Encoding u = new UTF8Encoding();
            return u.GetBytes(Value);
        }

        public override string ToString()
        {
            return Value;
        }


        public string ValueText
        {
            get { return Value; }
        }

        public object Clone()
        {
            return new data_P_string { Value = Value };
        }
    }
}
