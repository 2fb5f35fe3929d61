using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace norriNia.Helpers
{
    /// <summary>
    /// Uniwersalna klasa do serializacji obiektów do formatu XML
    /// </summary>
    /// <typeparam name="T">Typ do serializacji</typeparam>
    [Serializable]
    public class cSerializeXML<T>
    {
        public string GetXMLString()
        {
            // Utworzenie wirtualnego pliku
            MemoryStream fs = new MemoryStream();
            XmlSerializer s = new XmlSerializer(typeof(T));
            s.Serialize(fs, this);
            string t = "";
            byte[] b = fs.ToArray();
            for (int a = 0; a < b.Length; a++)
            {
                t += (char)b[a];
            }
            return t;
        }

        public MemoryStream GetXMLStream()
        {
            MemoryStream fs = new MemoryStream();
            XmlSerializer s = new XmlSerializer(typeof(T));
            s.Serialize(fs, this);
            fs.Position = 0;
            return fs;
        }

        public static T LoadFromXML(string xml)
        {
            byte[] c = new byte[xml.Length];
            for (int a = 0; a < c.Length; a++)
            {
                c[a] = (byte)xml[a];
            }
            MemoryStream fs = new MemoryStream(c);

            XmlSerializer s = new XmlSerializer(typeof(T));
            XmlTextReader r = new XmlTextReader(fs);
            r.XmlResolver = null;
            T o = (T)s.Deserialize(r);
            r.Close();
            return o;
        }

        private byte[] StringToByte(string t)
        {
            byte[] b = new byte[t.Length];
            for (int a = 0; a < t.Length; a++)
            {
                b[a] = (byte)t[a];
            }
            return b;
        }
    }


}
