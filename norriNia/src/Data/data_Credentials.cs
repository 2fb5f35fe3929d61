/*
 * Holds a login and password and turns them into a fixed 30-byte block and back. CheckString
 * accepts 3 to 10 characters taken only from ASCII letters and digits, so no colon can get in.
 * ToData checks both values, joins them as "Login:Haslo", passes the text through base64Encode and
 * writes the ASCII result zero-padded into 30 bytes. FromData reverses these steps and falls back
 * to "default"/"default" on any failure. TryParse runs both checks before it builds an instance.
 */
using norriNia.Helpers;
using System;
using System.Text;

namespace norriNia.Data
{
    /// <summary>
    /// login i hasło 
    /// </summary>
    [Serializable]
    public class data_Credentials:IBaseData,ICloneable
    {
        private static string AllowChars = "0123456789qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM";
        public string Login = "admin";
        public string Haslo = "admin";

        public data_Credentials()
        {
        }

        /// <summary>
        /// Checks only the upper length of 10 here, not the allowed characters or the minimum of 3,
        /// so ToData can still throw later.
        /// </summary>
        public data_Credentials(string Login, string Haslo)
        {
            if (Login.Length > 10)
            {
                throw new Exception("Błąd. Login powinień mieć długość maksymalnie 10 znaków");
            }
            if (Haslo.Length > 10)
            {
                throw new Exception("Błąd. Login powinień mieć długość maksymalnie 10 znaków");
            }
            this.Login = Login;
            this.Haslo = Haslo;
        }
        public static bool CheckString(string Test)
        {
            if (Test.Length < 3)
                return false;
            if (Test.Length > 10)
                return false;
            if (Test.IndexOf(':') >= 0)
                return false;
            for (int i = 0; i < Test.Length; i++)
            {
                if (AllowChars.IndexOf(Test[i]) < 0)
                    return false;
            }
            return true;
        }
        public static bool TryParse(string Login, string Password, out data_Credentials Credentials)
        {
            Credentials = null;
            // Both strings must pass before any object is built; on failure Credentials stays null
            // and false is returned.
            if (!CheckString(Login))
                return false;
            if (!CheckString(Password))
                return false;
            Credentials = new data_Credentials(Login, Password);
            return true;
        }
        #region IBaseData
        public void FromData(byte[] Data)
        {
            try
            {
                string base64 = Encoding.ASCII.GetString(Data);
                // With no NUL byte in Data, IndexOf returns -1 and Substring throws, which ends in
                // the catch below.
                base64 = base64.Substring(0, base64.IndexOf('\0'));
                string decoded = RenvaVik.Functions.Crypt.base64Decode(base64);
                // Parts after a second ':' are dropped; with no ':' at all, spl[1] throws and the
                // defaults are used.
                string[] spl = decoded.Split(new char[] { ':' });
                Login = spl[0];
                Haslo = spl[1];
            }
            catch
            {
                Login = "default"; Haslo = "default";
            }
        }
        public byte[] ToData()
        {
            if (!CheckString(Login))
                throw new Exception("Niepoprawny login");
            if (!CheckString(Haslo))
                throw new Exception("Niepoprawne hasło");
            string base64 = RenvaVik.Functions.Crypt.base64Encode(Login + ":" + Haslo);
            byte[] tmp = Encoding.ASCII.GetBytes(base64);
            // Encoded text longer than 30 bytes is cut at 30 by the loop, and shorter text is
            // padded with zeros.
            byte[] tmp2 = new byte[30];
            for (int i = 0; i < tmp2.Length; i++)
            {
                if (i < tmp.Length) tmp2[i] = tmp[i];
                else tmp2[i] = 0;
            }
            return tmp2;
        }
        public override string ToString()
        {
            return Login + ":" + Haslo;
        }
        public string ValueText { get { return ToString(); } }
        public object Clone()
        {
            data_Credentials r = new data_Credentials();
            r.Login = Login;
            r.Haslo = Haslo;
            return r;
        }
        #endregion
    }
}
