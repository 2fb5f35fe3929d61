/*
 * Keeps settings as text values in an XML document: a conf root, section elements named by a name
 * attribute, and value elements named by a key attribute. The document comes from a file or a
 * stream; CreateXmlDocument loads or creates it on first access and then keeps it in memory.
 * Derived classes write with SetValue and read with GetData. Every change, including the two
 * delete methods, is saved at once through WriteXML, which overwrites the whole file or stream.
 * Sections and keys are trimmed first, so " db " and "db" address the same section.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;

namespace RenvaVik.Xml
{
    public class XmlConfigBase
    {
        private Encoding kodowanie;
        private string plik_xml;
        private Stream xml_stream;
        /// <summary>
        /// Null until first use. CreateXmlDocument fills it and every later call reuses it, so
        /// changes made to the file elsewhere after that are not seen.
        /// </summary>
        private XmlDocument dokument_xml;

        /// <summary>
        /// Konstruktor obiektu XmlConfigBase
        /// </summary>
        /// <param name="xml_file_name"></param>
        public XmlConfigBase(string xml_file_name)
        {
            // Jezeli nie istnieje katalog xml pliku, to go tworz 
            string katalog = Path.GetDirectoryName(xml_file_name);
            // A missing folder is created already in the constructor; a bare file name has no
            // folder and skips this step.
            if (!string.IsNullOrEmpty(katalog) && !Directory.Exists(katalog))
                Directory.CreateDirectory(katalog);

            kodowanie = Encoding.UTF8;

            // A null name gets past the directory step, since GetDirectoryName returns null for
            // it, and is stopped here.
            if (xml_file_name == null)
                throw new ArgumentNullException("Brak podanej nazwy pliku XML");

            plik_xml = xml_file_name;
            xml_stream = null;
            dokument_xml = null;
        }

        public XmlConfigBase(Stream ms)
        {
            if (ms == null)
                throw new ArgumentNullException("Strumień ma wartośc NULL");

            xml_stream = ms;
            plik_xml = string.Empty;

            // A writable stream must also be seekable, because WriteXML rewinds and truncates it;
            // a read-only stream is accepted, but any write to it then fails.
            if (!xml_stream.CanRead)
                throw new IOException("Brak możliwości odczytywania ze strumienia");

            if (xml_stream.CanWrite == true && xml_stream.CanSeek != true)
                throw new IOException("Brak możliwości przesuwania wskaźnika strumienia");
        }


        /// <summary>
        /// Returns an empty string in stream mode.
        /// </summary>
        protected string GetFileName()
        {
            return plik_xml;
        }

        protected void SetValue(string section, string key, Object data)
        {
            if (section == null)
                throw new ArgumentNullException("section");

            if (key == null)
                throw new ArgumentNullException("key");

            // An empty text deletes the key instead of storing an empty value.
            if (data.ToString() == string.Empty)
            {
                DeleteValueKey(section, key);
                return;
            }

            section = section.Trim();
            key = key.Trim();
            string value = data.ToString();

            // XML, IO and access errors reach the caller; any other failure is ignored without a
            // report.
            try
            {
                CreateXmlDocument();
                XmlElement root = dokument_xml.DocumentElement;

                // Utworz sekcje, jezeli taka nie istnieje
                XmlNode node_sekcji = root.SelectSingleNode(SciezkaSekcji(section));

                // A missing section is appended at the end of the root with its name attribute, so
                // the section path finds it next time.
                if (node_sekcji == null)
                {
                    XmlElement nowaSekcja = dokument_xml.CreateElement("section");

                    XmlAttribute nazwaAtrybut = dokument_xml.CreateAttribute("name");
                    nazwaAtrybut.Value = section;

                    nowaSekcja.Attributes.Append(nazwaAtrybut);
                    node_sekcji = root.AppendChild(nowaSekcja);
                }


                // Utwórz wartość, jeżeli taka nie istnieje
                XmlNode node = node_sekcji.SelectSingleNode(SciezkaWartosci(key));

                // A missing key is added the same way inside its section.
                if (node == null)
                {
                    XmlElement nowaWartosc = dokument_xml.CreateElement("value");

                    XmlAttribute kluczAtrybut = dokument_xml.CreateAttribute("key");
                    kluczAtrybut.Value = key;

                    nowaWartosc.Attributes.Append(kluczAtrybut);
                    node = node_sekcji.AppendChild(nowaWartosc);
                }

                // An existing value is overwritten, and the whole document is saved.
                node.InnerText = value;
                WriteXML();
            }
            catch (XmlException x) { throw x; }
            catch (IOException x) { throw x; }
            catch (UnauthorizedAccessException x) { throw x; }
            catch { }
        }


        /// <summary>
        /// Zapisuje n/w ClassXmlConfig do strumienia lub pliku
        /// </summary>
        private void WriteXML()
        {
            if (plik_xml != string.Empty)
                dokument_xml.Save(plik_xml);
            else
            {
                if (xml_stream.CanWrite == false)
                    throw new IOException("Nie mogę zapisywać do strumienia");

                // Truncating before saving ensures no tail of a longer previous document remains
                // after the new one.
                xml_stream.SetLength(0);
                xml_stream.Seek(0, SeekOrigin.Begin);
                dokument_xml.Save(xml_stream);
            }
        }


        private void LoadXML()
        {
            if (plik_xml != string.Empty)
                dokument_xml.Load(plik_xml);
            else
            {
                // Reading starts at the beginning, whatever the stream position; a stream that
                // cannot seek is read from where it stands.
                if (xml_stream.CanSeek)
                    xml_stream.Seek(0, SeekOrigin.Begin);
                dokument_xml.Load(xml_stream);
            }
        }


        protected object GetData(string section, string key)
        {
            if (section == null)
                throw new ArgumentNullException("section");
            if (key == null)
                throw new ArgumentNullException("key");

            section = section.Trim();
            key = key.Trim();

            // Example: section "db" and key "host" give section[@name="db"]/value[@key="host"],
            // matched below the root.
            string sciezka = string.Format("{0}/{1}", SciezkaSekcji(section), SciezkaWartosci(key));

            try
            {
                CreateXmlDocument();
                XmlElement root = dokument_xml.DocumentElement;
                XmlNode node = root.SelectSingleNode(sciezka);

                // When nothing matches, node is null and the resulting exception is caught below,
                // so a missing key returns null. Otherwise the value comes back as a string.
                return node.InnerText;
            }
            catch (XmlException ex) { throw ex; }
            catch { return null; }
        }


        #region Metody pomocnicze
        /// <summary>
        /// Kasuje podany klucz wraz z wartością
        /// </summary>
        /// <param name="section">Nazwa sekcji</param>
        /// <param name="key">Nazwa klucza</param>
        public void DeleteValueKey(string section, string key)
        {
            if (section == null)
                throw new ArgumentNullException("section");

            if (key == null)
                throw new ArgumentNullException("key");

            section = section.Trim();
            key = key.Trim();

            string umiejscowienie = string.Format("{0}/{1}", SciezkaSekcji(section), SciezkaWartosci(key));

            try
            {
                CreateXmlDocument();
                XmlElement root = dokument_xml.DocumentElement;
                XmlNode node = root.SelectSingleNode(umiejscowienie);

                // A missing key leaves the document unchanged, but it is still saved.
                if (node != null)
                    node.ParentNode.RemoveChild(node);

                WriteXML();
            }
            catch (XmlException x) { throw x; }
            catch (IOException x) { throw x; }
            catch (UnauthorizedAccessException x) { throw x; }
            catch { }
        }


        /// <summary>
        /// Kasuje całą sekcję
        /// </summary>
        /// <param name="section">Nazwa sekcji</param>
        public void DeleteSection(string section)
        {
            if (section == null)
                throw new ArgumentNullException("section");

            section = section.Trim();
            string umiejscowienie = SciezkaSekcji(section);

            try
            {
                CreateXmlDocument();
                XmlElement root = dokument_xml.DocumentElement;
                XmlNode node = root.SelectSingleNode(umiejscowienie);

                // Removes the section together with all of its values; a missing section leaves
                // the document as it was.
                if (node != null)
                    node.ParentNode.RemoveChild(node);

                WriteXML();
            }
            catch (XmlException x) { throw x; }
            catch (IOException x) { throw x; }
            catch (UnauthorizedAccessException x) { throw x; }
            catch { }
        }


        private XmlDocument CreateXmlDocument()
        {
            if (dokument_xml != null)
                return dokument_xml;


            bool new_xml_file = false;

            // A file that does not exist yet, or an empty stream, starts a new document instead of
            // being loaded.
            if (plik_xml != string.Empty && File.Exists(plik_xml) == false)
                new_xml_file = true;

            if (plik_xml == string.Empty && xml_stream != null && xml_stream.CanSeek && xml_stream.Length == 0)
                new_xml_file = true;

            if (new_xml_file == true)
            {
                // The new document lives only in memory until the first write saves it.
                InternalCrteateEmptyXmlFile();
                return dokument_xml;
            }
            else
            {
                dokument_xml = new XmlDocument();
                // With no resolver set, loading follows no external DTD or entity references.
                dokument_xml.XmlResolver = null;
                LoadXML();
                return dokument_xml;
            }
        }


        /// <summary>
        /// Tworzy pusty dokument XML w pamięci
        /// </summary>
        private void InternalCrteateEmptyXmlFile()
        {
            XmlTextWriter writer = new XmlTextWriter(new MemoryStream(), kodowanie);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("conf");
            writer.WriteEndElement();
            writer.Flush();

            // Rewinding is needed because the writer left the position at the end, where Load
            // would find nothing.
            writer.BaseStream.Position = 0;

            dokument_xml = new XmlDocument();
            dokument_xml.Load(writer.BaseStream);
            writer.Close();
        }


        /// <summary>
        /// Zwraca sciezke do podanej wartości
        /// </summary>
        /// <param name="nazwa">Nazwa "key"</param>
        /// <returns>Tekst sciezki</returns>
        private string SciezkaWartosci(string nazwa)
        {
            return string.Format("value[@key=\"{0}\"]", nazwa);
        }


        /// <summary>
        /// Zwraca sciezke do podanej sekcji
        /// </summary>
        /// <param name="nazwa">Nazwa sekcji</param>
        /// <returns>Tekst sciezki</returns>
        private string SciezkaSekcji(string nazwa)
        {
            return string.Format("section[@name=\"{0}\"]", nazwa);
        }
        #endregion Metody pomocnicze
    }
}
