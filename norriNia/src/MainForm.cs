/*
 * The main window: it runs the connection to the controller (dalleMex), the open windows
 * (cForms) and the version check (cVersionControl), shows the connection by a diode and a
 * caption and keeps the log in a list and in a file in the settings folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using norriNia.Helpers;
using RenvaVik.Controls;
using RenvaVik.Functions;

namespace norriNia
{
    public class MainForm : Form
    {
        private dalleMex dallemex;
        private cForms forms;
        private cVersionControl versionControl;
        private cLog log;

        private Dioda dioda = new Dioda();
        private BelkaGradient belka = new BelkaGradient();
        private ListBox lista = new ListBox();

        public MainForm()
        {
            Text = "norriNia";
            ClientSize = new System.Drawing.Size(640, 400);
            dioda.SetBounds(4, 4, 24, 24);
            dioda.DiodeState = false;
            belka.SetBounds(32, 4, 604, 24);
            belka.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lista.SetBounds(4, 32, 632, 364);
            lista.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { dioda, belka, lista });

            log = new cLog(Path.Combine(Static.mainConfig.AppDataPath, "norriNia.log"));
        }

        void dallemex_LogAdd(object sender, dalleMex.LogEventArgs args)
        {
            log.LogAdd(args.LogType.ToString() + ": " + args.LogText);
            lista.Items.Add(args.datetime.ToString("HH:mm:ss") + " " + args.LogText);
            lista.TopIndex = lista.Items.Count - 1;
        }

        /// <summary>
        /// The event comes before ConnectionStatus changes, so the state is taken from it.
        /// </summary>
        void ShowConnection(bool connected)
        {
            dioda.DiodeState = connected;
            belka.BG_Text = dallemex.ConnectionInfo;
        }

        /// <summary>
        /// The version check starts after Connect, which empties the queue of commands.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            dallemex = new dalleMex();
            dallemex.LogAdd += dallemex_LogAdd;
            dallemex.Connected += (s, a) => ShowConnection(true);
            dallemex.Disconnected += (s, a) => ShowConnection(false);
            forms = new cForms(this, dallemex);
            dallemex.Connect();
            belka.BG_Text = dallemex.ConnectionInfo;
            versionControl = new cVersionControl(dallemex, GetType().Assembly.GetName().Version, Static.mainConfig);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Static.mainConfig.Save();
            Static.mainConfig.SaveSpeedConnections(Path.Combine(Static.mainConfig.AppDataPath, Program.SpeedConnectionsFile));
            forms.CloseAll();
            versionControl.Dispose();
            dallemex.Dispose();
            base.OnFormClosed(e);
        }
    }
}
