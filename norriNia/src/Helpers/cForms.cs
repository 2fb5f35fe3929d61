using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace norriNia.Helpers
{
    /// <summary>
    /// Klasa służąca do zarządzania otwartymi oknami programu
    /// </summary>
    public class cForms
    {
        List<Form> list = new List<Form>();
        private dalleMex dallemex;
        private Form mainForm;

        /// <summary>
        /// Konstruktor klasy
        /// </summary>
        /// <param name="mainForm">Główne okno programu</param>
        /// <param name="dallemex">Referencja do obiektu dalleMex</param>
        public cForms(Form mainForm, dalleMex dallemex)
        {
            this.dallemex = dallemex;
            this.mainForm = mainForm;
        }

        /// <summary>
        /// Funkcja sprawdza, czy okno z podanym typem jest już otwarte
        /// </summary>
        public bool IsOpen(Type FormType)
        {
            // Wyczyszczenie zamkniętych operacji
            ClearDisposed();

            // Sprawdzenie czy dane okno jest już otwarte
            for (int a = 0; a < list.Count; a++)
            {
                if (list[a].GetType() == FormType)
                {
                    return list[a].Visible;
                }
            }

            return false;
        }

        /// <summary>
        /// Funkcja dodaje nowe okno
        /// </summary>
        public Form AddForm(Type FormType)
        {
            // Wyczyszczenie zamkniętych operacji
            ClearDisposed();

            // Sprawdzenie czy dane okno jest już otwarte
            for (int a = 0; a < list.Count; a++)
            {
                if (list[a].GetType() == FormType)
                {
                    if (list[a].WindowState == FormWindowState.Minimized)
                    {
                        list[a].WindowState = FormWindowState.Normal;
                    }
                    list[a].Show();
                    list[a].BringToFront();
                    list[a].Activate();
                    return list[a];
                }
            }


            // Okno nie jest otwarte, można je otworzyć
            try
            {
                Form f = (Form)Activator.CreateInstance(FormType, new object[] { dallemex }); // Utworzenie okna
                f.FormClosing += new FormClosingEventHandler(F_FormClosing);

                // Przywracanie pozycji okna
                if (Static.mainConfig.Main.SaveWindowsPos)
                {
                    Point location = new Point(
                        Static.mainConfig.CFG.GetValue<int>("Layout", f.Name + ".location.x", -1),
                        Static.mainConfig.CFG.GetValue<int>("Layout", f.Name + ".location.y", -1));

                    Size size = new Size(
                        Static.mainConfig.CFG.GetValue<int>("Layout", f.Name + ".size.width", 0),
                        Static.mainConfig.CFG.GetValue<int>("Layout", f.Name + ".size.height", 0));

                    f.WindowState = (FormWindowState)Static.mainConfig.CFG.GetValue<int>("Layout", f.Name + ".windowstate", (int)FormWindowState.Normal);

                    if (
                        location.X != -1
                        && location.Y != -1
                        && size.Width != 0
                        && size.Height != 0
                        && f.WindowState == FormWindowState.Normal
                        )
                    {
                        f.StartPosition = FormStartPosition.Manual;
                        f.Location = location;
                        if (f.FormBorderStyle != FormBorderStyle.FixedSingle)
                        {
                            f.Size = size;
                        }
                    }
                }
                f.Show();
                list.Add(f);
                return f;
            }
            catch (Exception e)
            {
                MessageBox.Show("Błąd podczas otwierania okna.\n" + e.ToString());
            }
            return null;
        }

        void F_FormClosing(object sender, FormClosingEventArgs e)
        {
            Form f = (Form)sender;

            Static.mainConfig.CFG.SetValue("Layout", f.Name + ".location.x", f.Location.X);
            Static.mainConfig.CFG.SetValue("Layout", f.Name + ".location.y", f.Location.Y);
            Static.mainConfig.CFG.SetValue("Layout", f.Name + ".size.width", f.Size.Width);
            Static.mainConfig.CFG.SetValue("Layout", f.Name + ".size.height", f.Size.Height);
            Static.mainConfig.CFG.SetValue("Layout", f.Name + ".windowstate", (int)f.WindowState);

            f.FormClosing -= new FormClosingEventHandler(F_FormClosing);
        }

        /// <summary>
        /// Funkcja służy do przywracania domyślnego rozmieszczenia okien
        /// </summary>
        public void ResetLayout()
        {
            // Reset zapisanych pozycji okien
            ((RenvaVik.Xml.XmlConfigBase)Static.mainConfig.CFG).DeleteSection("Layout");
        }

        /// <summary>
        /// Funkcja usuwa z listy wszystkie formy które zostały już usunięte
        /// </summary>
        private void ClearDisposed()
        {
            for (int a = list.Count - 1; a >= 0; a--)
            {
                if (list[a].IsDisposed)
                {
                    list.Remove(list[a]);
                }
            }
        }

        /// <summary>
        /// Funkcja służy do zamykania wszystkich użytych niemodalnych okien
        /// </summary>
        public void CloseAll()
        {
            // Wyczyszczenie zamkniętych operacji
            ClearDisposed();

            // Zamyka wszystkie okna
            for (int a = 0; a < list.Count; a++)
            {
                list[a].Close();
            }

            // Czyszczenie wszystkiego co się zamknęło
            ClearDisposed();
        }

        public int Count
        {
            get { return list.Count; }
        }

        public Form this[int index]
        {
            get
            {
                return list[index];
            }
        }
    }
}
