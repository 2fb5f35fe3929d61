using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace norriNia.Helpers
{
    /// <summary>
    /// Uniwersalna klasa do serializacji obiektów do formatu binarnego
    /// </summary>
    /// <typeparam name="T">Typ do serializacji</typeparam>
    [Serializable]
    public class cSerializeBinnary<T>
    {

        public void SaveToFile(string fileName)
        {
            FileStream FS = new FileStream(fileName, FileMode.Create);
            BinaryFormatter BF = new BinaryFormatter();
            BF.Serialize(FS, this);
            FS.Close();
        }

        public static T LoadFromFile(string fileName)
        {
            using (FileStream FS = File.OpenRead(fileName))
            {
                BinaryFormatter BF = new BinaryFormatter();
                return (T)BF.Deserialize(FS);
            }
        }
    }
}
