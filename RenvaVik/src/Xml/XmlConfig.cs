/*
 * Typed access to the settings kept by XmlConfigBase. GetValue converts the stored text to the
 * type of its default; a missing key gives the default, which is written into the settings
 * while CreateIfMissing is true, so the file lists every key the program reads.
 */
using System;
using System.IO;

namespace RenvaVik.Xml
{
    public class XmlConfig : XmlConfigBase
    {
        public bool CreateIfMissing = true;

        public XmlConfig(string xml_file_name) : base(xml_file_name)
        {
        }

        public XmlConfig(Stream ms) : base(ms)
        {
        }

        public T GetValue<T>(string section, string key, T Default)
        {
            object data = GetData(section, key);
            if (data == null)
            {
                if (CreateIfMissing)
                    SetValue(section, key, Default);
                return Default;
            }
            // SetValue stored the value through ToString in the current culture, so it is read
            // back in the same one.
            return (T)Convert.ChangeType(data, typeof(T));
        }

        public new void SetValue(string section, string key, object value)
        {
            base.SetValue(section, key, value);
        }
    }
}
