/*
 * Holds a 10-character ID made only of digits and upper-case A–F. ToData checks it with
 * CheckString and writes it as exactly 10 ASCII bytes. FromData takes the bytes back without any
 * check.
 */
using System;
using System.Text;

namespace norriNia.Data
{
    /// <summary>
    /// 10 char ID number for GSM communicate
    /// </summary>
    [Serializable]
    public class data_DeviceId:IBaseData, ICloneable
    {
        static string AllowChars = "0123456789ABCDEF";
        public string ID = "0123456789";

        public data_DeviceId()
        {
        }
        /// <summary>
        /// Only the length is checked here; the character set is checked later in ToData.
        /// </summary>
        public data_DeviceId(string ID)
        {
            if (ID.Length != 10)
                throw new Exception("Błąd. ID powinień mieć długość 10 znaków");
            this.ID = ID;
        }

        public static bool CheckString(string Test)
        {
            if (Test.Length != 10)
                return false;
            for (int i = 0; i < Test.Length; i++)
            {
                if (AllowChars.IndexOf(Test[i]) < 0)
                    return false;
            }
            return true;
        }
        #region IBaseData
        public void FromData(byte[] Data)
        {
            // The whole array becomes the ID, so any padding or extra bytes stay part of the
            // string.
            ID = Encoding.ASCII.GetString(Data);
        }
        public byte[] ToData()
        {
            if (!CheckString(ID))
                throw new Exception("Niepoprawny ID");
            byte[] tmp = Encoding.ASCII.GetBytes(ID);
            // CheckString has already ensured 10 ASCII characters, so the copy fills all 10 bytes
            // and the zero branch is never reached.
            byte[] tmp2 = new byte[10];
            for (int i = 0; i < tmp2.Length; i++)
            {
                if (i < tmp.Length) tmp2[i] = tmp[i];
                else tmp2[i] = 0;
            }
            return tmp2;
        }
        public override string ToString()
        {
            return ID;
        }
        public string ValueText { get { return ToString(); } }
        public object Clone()
        {
            data_DeviceId r = new data_DeviceId();
            r.ID = ID;
            return r;
        }

        #endregion
    }
}
