/*
 * Appends lines (timestamped if AddDateTime) to a text log in windows-1250. Before each write,
 * CheckFile creates the folder if needed. Once the file exceeds MaxSize bytes, CheckFile renames
 * it aside so the next line starts a new file. LogAdd swallows every error, so logging never
 * throws to the caller.
 */
using System;
using System.Text;

namespace RenvaVik.Functions
{
    /// <summary>
    /// Obsluga pliku z logami
    /// </summary>
    public class cLog
    {
        private string LogFile;
        /// <summary>
        /// Equals 1024000 bytes; the rename happens only when the length is strictly greater.
        /// </summary>
        private long MaxSize = 1024000; // 1 MB
        public bool AddDateTime = true;

        public cLog(string LogFileName)
        {
            this.LogFile = LogFileName;
        }

        /// <summary>
        /// Inicjalizacja obiektu, przy podaniu maksymalnej wielkosci pliku.
        /// </summary>
        /// <param name="MaxSize">Maksymalna wielkosc pliku, przy przekroczeniu
        /// tego limitu 
        /// plik zostanie przenazwany na rrMMdd-GGmm_nazwa</param>
        public cLog(string LogFileName, long MaxSize)
        {
            this.LogFile = LogFileName;
            this.MaxSize = MaxSize;
        }

        private void CheckFile()
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(LogFile);

            if (!System.IO.Directory.Exists(fi.DirectoryName)) System.IO.Directory.CreateDirectory(fi.DirectoryName);

            if (fi.Exists && fi.Length > MaxSize)
            {
                System.DateTime dt = DateTime.Now;
                // The new name, in the same folder, is the two-digit year, month and day, a dash,
                // hour and minute, an underscore and the original name, so app.log becomes
                // yyMMdd-HHmm_app.log.
                fi.MoveTo(System.IO.Path.Combine(fi.DirectoryName, string.Format("{0:00}{1:00}{2:00}-{3:00}{4:00}_{5}", dt.Year - 2000, dt.Month, dt.Day, dt.Hour, dt.Minute, fi.Name)));
            }
        }

        public void LogAdd(string Text)
        {
            try
            {
                CheckFile();

                System.IO.StreamWriter sw = new System.IO.StreamWriter(LogFile, true,
                        System.Text.Encoding.GetEncoding("windows-1250"));

                // With AddDateTime, the line starts with the current time in yyyy-MM-dd HH:mm:ss
                // form followed by "> ".
                sw.WriteLine((AddDateTime ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "> " : "") + Text);
                sw.Close();
            }
            catch { }
        }
    }
}
