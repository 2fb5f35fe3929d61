using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using norriNia;
using norriNia.CFG;
using RenvaVik.Xml;
using Xunit;
using Conn = norriNia.CFG.mainConfig.sConnection.eConnectionType;

/// <summary>The jobs that fetch from the update server's stand-in.</summary>
public class UpdateTests
{
    static readonly byte[] image = Enumerable.Range(0, 600).Select(i => (byte)i).ToArray();

    static byte[] Zip(Dictionary<string, string> files)
    {
        MemoryStream ms = new MemoryStream();
        using (ZipOutputStream zip = new ZipOutputStream(ms))
            foreach (var f in files)
            {
                zip.PutNextEntry(new ZipEntry(f.Key));
                byte[] b = System.Text.Encoding.UTF8.GetBytes(f.Value);
                zip.Write(b, 0, b.Length);
            }
        return ms.ToArray();
    }

    /// <summary>The descriptions and zips that the update server holds, under their hashes.</summary>
    static void Publish(Stand updates, mainConfig cfg)
    {
        File.WriteAllText(Path.Combine(updates.Dir, cfg.Main.UpdateHashXmlDevice),
            "<firmware><file>sterownik_1.1.zip</file><version>1.1.0.0</version><name>Sterownik</name><hash>fw0001</hash>"
            + "<date>2026-12-01</date><desc>Nowy%20program</desc><versionPC>1.0.0.0</versionPC></firmware>");
        File.WriteAllText(Path.Combine(updates.Dir, cfg.Main.UpdateHashXmlPC), "<program><version>9.9.9.9</version></program>");
        File.WriteAllText(Path.Combine(updates.Dir, cfg.Main.UpdateWWWXml), "<www><version>1.2.0.0</version><versionSTR>1.2.0.0</versionSTR><hash>www0001</hash></www>");
        File.WriteAllBytes(Path.Combine(updates.Dir, "fw0001"), JobTests.FlashZip(image, "1.1.0.0"));
        File.WriteAllBytes(Path.Combine(updates.Dir, "www0001"), Zip(new Dictionary<string, string>
            { { "www/index.htm", "<html>1.2</html>" }, { "www/www.xml", "<www><version>1.2.0.0</version></www>" } }));
    }

    [Fact]
    public void J15_Version_control()
    {
        using (Stand u = Stand.Updates())
        using (Stand c = Stand.Controller("version=1.0.0.0"))
        {
            mainConfig cfg = Settings.For(Conn.HTTP, c);
            cfg.Main.AutoCheckUpdates = true;
            Publish(u, cfg);
            Directory.CreateDirectory(Path.Combine(c.Card, "www"));
            File.WriteAllText(Path.Combine(c.Card, "www", "www.xml"), "<www><version>1.0.0.0</version></www>");
            dalleMex dm = Ui.Run(() => new dalleMex());
            Ui.Run(() => dm.Connect());
            cVersionControl vc = Ui.Run(() => new cVersionControl(dm, new Version(1, 0, 0, 0), cfg));
            try
            {
                Func<bool> all = () => vc.DeviceVersion_Current != null && vc.DeviceVersion_Available != null
                    && vc.AppVersion_Available != null && vc.WWWVersion_Current != null && vc.WWWVersion_Available != null;
                Ui.WaitFor(all, 20000, "the versions");
                Assert.Equal(new Version(1, 0, 0, 0), vc.DeviceVersion_Current);
                Assert.Equal(new Version(1, 1, 0, 0), vc.DeviceVersion_Available);
                Assert.Equal(new Version(9, 9, 9, 9), vc.AppVersion_Available);
                Assert.Equal(new Version(1, 0, 0, 0), vc.WWWVersion_Current);
                Assert.Equal(new Version(1, 2, 0, 0), vc.WWWVersion_Available);
                Assert.True(vc.DeviceVersion_IsNew.Value && vc.AppVersion_IsNew.Value && vc.WWWVersion_IsNew.Value);

                vc.Reset();
                Assert.Null(vc.DeviceVersion_IsNew);
                Assert.Null(vc.WWWVersion_IsNew);
                vc.Check();
                Ui.WaitFor(all, 20000, "the versions again");
            }
            finally
            {
                vc.Dispose();
                dm.Dispose();
            }
        }
    }

    [Fact]
    public void J16_New_firmware_from_the_update_server()
    {
        using (Stand u = Stand.Updates())
        {
            Static.mainConfig = new mainConfig(new XmlConfig(new MemoryStream()));
            Publish(u, Static.mainConfig);
            cFlash.cFlashFile d = cFlash.CheckNewVersion("auto_1.0.0.0");
            Assert.Equal("sterownik_1.1.zip", d.FileName);
            Assert.Equal(new Version(1, 1, 0, 0), d.version);
            Assert.Equal("fw0001", d.Hash);
            Assert.Equal("Nowy program", d.Description);
            Assert.Equal(new Version(1, 0, 0, 0), d.versionPC);

            cFlash.cFlashFile ff = cFlash.DownloadNewFlashFile("Updater");
            Assert.Equal("sterownik_1.1.zip", ff.FileName);
            Assert.Equal("Sterownik", ff.Name);
            Assert.Equal(new Version(1, 1, 0, 0), ff.version);
            Assert.Equal(new DateTime(2026, 12, 1), ff.Date);
            Assert.Equal(image, ff.Data);
            Assert.Equal(image, cFlash.DownloadFlashFile("http://go.updates.example/link/fw0001/x").Data);
            Assert.Throws<WebException>(() => cFlash.DownloadFlashFile("http://go.updates.example/link/none/x"));
        }
    }

    static cUpgradeWWW Upgrade(List<string> events)
    {
        cUpgradeWWW up = Ui.Run(() => new cUpgradeWWW());
        up.OperationPart += (s, a) => events.Add("part");
        up.OperationComplette += (s, a) => events.Add("complete");
        up.OperationError += (s, a) => { events.Add("error"); events.Add(a.Text); };
        up.LogLine += (s, a) => events.Add(a.Text);
        return up;
    }

    [Fact]
    public void J17_Web_pages_uploaded_to_the_controller()
    {
        using (Stand u = Stand.Updates())
        using (Stand c = Stand.Controller())
        {
            mainConfig cfg = Settings.For(Conn.HTTP, c);
            Publish(u, cfg);
            List<string> events = new List<string>();
            cUpgradeWWW given = Upgrade(events);
            given.ZipData = Zip(new Dictionary<string, string> { { "www/index.htm", "<html>1.3</html>" }, { "img/a.gif", "GIF" } });
            Ui.Run(() => given.Start());
            Ui.WaitFor(() => events.Contains("complete"), what: "the upload of a given zip");
            Assert.Equal("<html>1.3</html>", File.ReadAllText(Path.Combine(c.Card, "www", "index.htm")));
            Assert.Equal("GIF", File.ReadAllText(Path.Combine(c.Card, "img", "a.gif")));
            Assert.Contains("Wgrywanie pliku: img/a.gif, Próba: 1/3", events);
            Assert.True(events.Count(e => e == "part") >= 2);
            Assert.Equal(100, given.PercentComplette);

            events.Clear();
            Ui.Run(() => Upgrade(events).Start());
            Ui.WaitFor(() => events.Contains("complete") || events.Contains("error"), what: "the upload of a fetched zip");
            Assert.True(events.Contains("complete"), string.Join("\n", events));
            Assert.Equal("<html>1.2</html>", File.ReadAllText(Path.Combine(c.Card, "www", "index.htm")));

            events.Clear();
            cfg.Connection.ETH_Pass = "zle";
            cUpgradeWWW refused = Upgrade(events);
            refused.ZipData = given.ZipData;
            Ui.Run(() => refused.Start());
            Ui.WaitFor(() => events.Contains("error"), what: "the failed upload");
            Assert.Contains("Wgrywanie pliku: www/index.htm, Próba: 3/3", events);
            Assert.DoesNotContain("complete", events);
        }
    }
}
