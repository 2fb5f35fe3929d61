using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RenvaVik.Controls;
using RenvaVik.DialogForms;
using RenvaVik.Functions;
using RenvaVik.Xml;
using Xunit;

public class RenvaVikTests
{
    [Fact]
    public void J20_XmlConfig_on_a_file_and_on_a_stream()
    {
        string dir = Path.Combine(Path.GetTempPath(), "norriNia-test-" + Guid.NewGuid().ToString("N"));
        string file = Path.Combine(dir, "sub", "settings.xml");
        try
        {
            XmlConfig cfg = new XmlConfig(file);
            Assert.Equal(5, cfg.GetValue("Main", "Count", 5));
            cfg.SetValue(" Main ", "Ratio", 2.5);
            cfg.SetValue("Main", "Name", "abc");
            cfg.CreateIfMissing = false;
            Assert.Equal("x", cfg.GetValue("Main", "Missing", "x"));

            XmlConfig again = new XmlConfig(file);
            Assert.Equal(5, again.GetValue("Main", "Count", 0));
            Assert.Equal(2.5, again.GetValue("Main", "Ratio", 0.0));
            Assert.Equal("y", again.GetValue("Main", "Missing", "y"));
            again.SetValue("Main", "Name", "");
            again.DeleteValueKey("Main", "Count");
            again.SetValue("Other", "Flag", true);
            again.DeleteSection("Main");
            XmlConfig third = new XmlConfig(file);
            third.CreateIfMissing = false;
            Assert.Equal(0.0, third.GetValue("Main", "Ratio", 0.0));
            Assert.True(third.GetValue("Other", "Flag", false));

            MemoryStream ms = new MemoryStream();
            new XmlConfig(ms).SetValue("db", "host", "serwer");
            Assert.Contains("serwer", Encoding.UTF8.GetString(ms.ToArray()));
            Assert.Equal("serwer", new XmlConfig(ms).GetValue("db", "host", ""));
            Assert.Throws<IOException>(() => new XmlConfig(new MemoryStream(new byte[0], false)).SetValue("db", "host", "x"));
            // A settings file that cannot be written, here a folder's name: SetValue says so.
            Assert.Throws<UnauthorizedAccessException>(() => new XmlConfig(dir).SetValue("db", "host", "x"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void J21_Crypt_round_trips()
    {
        string secret = Crypt.CryptText("Zażółć gęślą jaźń", "klucz");
        Assert.NotEqual("Zażółć gęślą jaźń", secret);
        Assert.Equal("Zażółć gęślą jaźń", Crypt.DecryptText(secret, "klucz"));
        Assert.NotEqual("Zażółć gęślą jaźń", Crypt.DecryptText(secret, "inny"));
        Assert.Equal("YWRtaW46YWRtaW4=", Crypt.base64Encode("admin:admin"));
        Assert.Equal("łódź", Crypt.base64Decode(Crypt.base64Encode("łódź")));
        Assert.Equal("", Crypt.base64Decode("not base64!"));
        Assert.Equal("hasło", Crypt.DecryptAndDecodebase64(Crypt.CryptAndEncodebase64("hasło", "k"), "k"));
    }

    [Fact]
    public void J22_cLog_lines_and_the_file_moved_aside()
    {
        string dir = Path.Combine(Path.GetTempPath(), "norriNia-test-" + Guid.NewGuid().ToString("N"));
        string file = Path.Combine(dir, "app.log");
        try
        {
            cLog log = new cLog(file, 20);
            log.LogAdd("pierwsza łódź");
            string line = File.ReadAllText(file, Encoding.GetEncoding("windows-1250"));
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d> pierwsza łódź\r?\n$", line);
            log.LogAdd("druga");
            string[] files = Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(2, files.Length);
            Assert.Matches(@"^\d{6}-\d{4}_app\.log$", files[0]);
            Assert.Equal("app.log", files[1]);
            Assert.Contains("pierwsza", File.ReadAllText(Path.Combine(dir, files[0]), Encoding.GetEncoding("windows-1250")));
            Assert.Contains("druga", File.ReadAllText(file));
            cLog plain = new cLog(Path.Combine(dir, "plain.log")) { AddDateTime = false };
            plain.LogAdd("bez daty");
            Assert.Equal("bez daty" + Environment.NewLine, File.ReadAllText(Path.Combine(dir, "plain.log")));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    class Combo : LantarioComboBoxImage
    {
        public void Draw(Graphics g, int index)
        {
            OnDrawItem(new DrawItemEventArgs(g, Font, new Rectangle(0, 0, 200, 20), index, DrawItemState.None, Color.Black, Color.White));
        }
    }

    static int Ink(Bitmap b, Rectangle r, Func<Color, bool> what)
    {
        int n = 0;
        for (int x = r.Left; x < r.Right; x++)
            for (int y = r.Top; y < r.Bottom; y++)
                if (what(b.GetPixel(x, y))) n++;
        return n;
    }

    static Bitmap Shot(Control c)
    {
        Bitmap b = new Bitmap(c.Width, c.Height);
        c.DrawToBitmap(b, new Rectangle(0, 0, c.Width, c.Height));
        return b;
    }

    [Fact]
    public void J26_Controls_on_a_form()
    {
        Form f = Ui.Run(() => new Form { ClientSize = new Size(500, 400) });
        try
        {
            BelkaGradient belka = null;
            Dioda dioda = null;
            Combo combo = null;
            LantarioGlacialList list = null;
            Ui.Run(() =>
            {
                belka = new BelkaGradient { Bounds = new Rectangle(0, 0, 300, 30), BG_Text = "Belka", BG_Color_1 = Color.Blue, BG_Color_2 = Color.White };
                dioda = new Dioda { Bounds = new Rectangle(310, 0, 40, 40), DiodeColor = Color.Red };
                combo = new Combo { Bounds = new Rectangle(0, 50, 200, 20) };
                list = new LantarioGlacialList { Bounds = new Rectangle(0, 100, 400, 200), NoDataText = "Brak danych" };
                f.Controls.AddRange(new Control[] { belka, dioda, combo, list });
                f.Show();
            });

            Ui.Run(() =>
            {
                Bitmap b = Shot(belka);
                Assert.True(b.GetPixel(2, 15).B > 200 && b.GetPixel(2, 15).R < 50);
                Assert.True(b.GetPixel(297, 15).R > 200);
                Func<Color, bool> dark = c => c.R < 100 && c.B < 100;
                Assert.Equal(0, Ink(b, new Rectangle(0, 0, 60, 30), dark));
                belka.BG_HorAlign = StringAlignment.Near;
                Assert.True(Ink(Shot(belka), new Rectangle(0, 0, 60, 30), dark) > 0);
            });

            Color lit = Ui.Run(() => Shot(dioda).GetPixel(25, 25));
            Ui.Run(() => dioda.DiodeState = false);
            Ui.WaitFor(() => Shot(dioda).GetPixel(25, 25).R < lit.R - 100, 3000, "the diode to fade");
            Assert.True(lit.R > 200 && lit.G < 80);
            Ui.Run(() =>
            {
                // A change time of 10 ms is one the designer saves.
                dioda.DiodeTime = 10;
                Assert.True(System.ComponentModel.TypeDescriptor.GetProperties(dioda)["DiodeTime"].ShouldSerializeValue(dioda));
            });

            Ui.Run(() =>
            {
                Bitmap image = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(image)) g.Clear(Color.Blue);
                combo.Items.Add(new LantarioComboBoxImageItem("Pozycja", image));
                combo.Items.Add(new LantarioComboBoxImageItem("Pozycja", -1, true, Color.Red));
                combo.Items.Add(new LantarioComboBoxImageItem("Pozycja", -1, false, Color.Red));
                Bitmap b = new Bitmap(200, 60);
                using (Graphics g = Graphics.FromImage(b))
                {
                    combo.Draw(g, 0);
                    g.TranslateTransform(0, 20);
                    combo.Draw(g, 1);
                    g.TranslateTransform(0, 20);
                    combo.Draw(g, 2);
                }
                Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(8, 8).ToArgb());
                Func<Color, bool> red = c => c.R > 150 && c.G < 100;
                int bold = Ink(b, new Rectangle(0, 20, 200, 20), red), plain = Ink(b, new Rectangle(0, 40, 200, 20), red);
                Assert.True(plain > 0 && bold > plain);
            });

            Ui.Run(() =>
            {
                Func<Color, bool> grey = c => c.R == 100 && c.G == 100 && c.B == 100;
                Assert.True(Ink(Shot(list), new Rectangle(100, 80, 200, 60), grey) > 0);

                list.Columns.Add("Nazwa", 50);
                list.Columns.Add("Opis", 50);
                list.Columns.Add("X", 50);
                list.Items.Add("pierwsza pozycja o dlugiej nazwie").SubItems[1].Text = "a";
                list.AutoWidthColumn = 1;
                int first = list.Columns[0].Width, last = list.Columns[2].Width;
                Assert.True(first > 100);
                Assert.Equal(400 - first - last - 5, list.Columns[1].Width);
                Assert.Equal(0, Ink(Shot(list), new Rectangle(100, 80, 200, 60), grey));
            });
        }
        finally
        {
            Ui.Run(() => f.Close());
        }
    }

    [Fact]
    public void J27_InputBox()
    {
        Func<string, Action<Form>, Tuple<bool, string>> ask = (pass, act) => Ui.Run(() =>
        {
            InputBox box = pass == null ? new InputBox() : new InputBox(pass[0]);
            Timer t = new Timer { Interval = 300 };
            t.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == "Tytuł");
                if (form == null) return;
                t.Stop();
                act(form);
            };
            t.Start();
            bool ok = box.Pokaz("Tytuł", "Podaj tekst", "domyślny");
            return Tuple.Create(ok, box.Odczyt);
        });

        Assert.Equal(Tuple.Create(true, "domyślny"), ask(null, form => Button(form, "Ok").PerformClick()));
        Assert.Equal(false, ask(null, form => Button(form, "Anuluj").PerformClick()).Item1);
        char shown = ' ';
        Assert.Equal(Tuple.Create(true, "abc"), ask("*", form => { shown = TextBox(form).PasswordChar; TextBox(form).Text = "abc"; Press(TextBox(form), Keys.Enter); }));
        Assert.Equal('*', shown);
        Assert.Equal(false, ask(null, form => Press(TextBox(form), Keys.Escape)).Item1);
    }

    /// <summary>
    /// A key down as the message loop hands it on; Xvfb has no window manager to give a window
    /// the focus that SendKeys needs.
    /// </summary>
    static void Press(Control c, Keys key)
    {
        Message m = Message.Create(c.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
        c.PreProcessMessage(ref m);
    }

    static Button Button(Control c, string text)
    {
        return All(c).OfType<Button>().Single(b => b.Text == text);
    }

    static TextBox TextBox(Control c)
    {
        return All(c).OfType<TextBox>().Single();
    }

    static System.Collections.Generic.IEnumerable<Control> All(Control c)
    {
        foreach (Control child in c.Controls)
        {
            yield return child;
            foreach (Control x in All(child)) yield return x;
        }
    }
}
