using System;
using System.IO;
using System.Windows.Forms;
using RenvaVik.Xml;

namespace norriNia
{
    static class Program
    {
        public const string SpeedConnectionsFile = "SpeedConnections.dat";

        /// <summary>
        /// Pierwszy argument: katalog ustawień (domyślnie norriNia w katalogu danych aplikacji
        /// użytkownika), w którym leżą norriNia.xml, lista szybkich połączeń i log.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "norriNia");

            CFG.mainConfig cfg = new CFG.mainConfig(new XmlConfig(Path.Combine(folder, "norriNia.xml")));
            cfg.AppDataPath = folder;
            cfg.LoadSpeedConnections(Path.Combine(folder, SpeedConnectionsFile));
            Static.mainConfig = cfg;

            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
