using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using norriNia;
using norriNia.Command;
using norriNia.Data;
using norriNia.FileOperation;
using norriNia.Parametr;
using Xunit;
using Conn = norriNia.CFG.mainConfig.sConnection.eConnectionType;

/// <summary>The jobs that run on a connection to the controller's stand-in.</summary>
public class JobTests
{
    static dalleMex Connect(Stand c, Conn type)
    {
        Settings.For(type, c);
        dalleMex dm = Ui.Run(() => new dalleMex());
        Assert.True(Ui.Run(() => dm.Connect()));
        return dm;
    }

    [Fact]
    public void J6_Command_pack()
    {
        using (Stand c = Stand.Controller())
        {
            dalleMex dm = Connect(c, Conn.Socket);
            try
            {
                List<string> events = new List<string>();
                cCommandPack pack = Ui.Run(() => new cCommandPack(dm));
                pack.CommandPart += (s, a) => events.Add("part");
                pack.CommandError += (s, a) => events.Add("error");
                pack.CommandComplete += (s, a) => events.Add("complete");
                pack.AddCommand(new[] { cCommand.GetCmd(eCommandName.CMD_CFG_VERSION), cCommand.GetCmd(eCommandName.GetStatus), new cCommand(7, 0, 1) });
                Ui.Run(() => pack.Send());
                Ui.WaitFor(() => events.Contains("complete"), what: "the pack");
                Assert.Equal(new[] { "error", "part", "part", "complete" }, events.OrderBy(e => e == "complete").ThenBy(e => e));
                Assert.Equal("1.0.0.0", pack[new CId(5, 0, 2)].RcvData.ValueText);
                Assert.Equal(eCommandStatus.ErrorNAK, pack[new CId(7, 0, 1)].Status);

                // A pack the controller does not answer in time.
                cCommandPack slow = Ui.Run(() => new cCommandPack(dm));
                ((System.Timers.Timer)typeof(cCommandPack).GetField("tmTimeOut", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(slow)).Interval = 300;
                slow.TimeOutError += (s, a) => events.Add("timeout");
                slow.AddCommand(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION));
                c.Signal("STOP");
                Ui.Run(() => slow.Send());
                Ui.WaitFor(() => events.Contains("timeout"), what: "the pack's timeout");
                c.Signal("CONT");
            }
            finally
            {
                dm.Dispose();
            }
        }
    }

    static cParamListHandling Handling(dalleMex dm, List<string> events)
    {
        cParamListHandling h = Ui.Run(() => new cParamListHandling(dm));
        h.OperationCompleted += (s, a) => events.Add("completed");
        h.ParamChanged += (s, a) => events.Add("changed");
        h.Error += (s, a) => events.Add("error");
        return h;
    }

    [Fact]
    public void J7_Read_all_parameters()
    {
        using (Stand c = Stand.Controller("version=2.1.0.0"))
        {
            dalleMex dm = Connect(c, Conn.HTTP);
            try
            {
                List<string> events = new List<string>();
                cParamListHandling h = Handling(dm, events);
                h.ReadAll(false);
                Ui.WaitFor(() => events.Contains("completed"), what: "ReadAll");
                Assert.Equal(cParamList.GetParamZestaw(null, true).Length - 8, h.ParamList.Count);
                Assert.Equal(h.ParamList.Count, h.ParamList.CountByStatus(eParamStatus.Loaded));
                Assert.Equal(100.0, h.PercentageOfCompletion);
                Assert.Equal(new Version(2, 1, 0, 0), h.ParamList.Info.Wersja);
                Assert.Null(h.ParamList[new CId(1, 0, 0x00), eMode.Read]);
                Assert.IsType<data_P_Regulator>(h.ParamList[new CId(1, 0, 0x18), eMode.Read].Data);
                Assert.True(events.Count(e => e == "changed") > h.ParamList.Count);

                events.Clear();
                h.ReadAll(true);
                Ui.WaitFor(() => events.Contains("completed"), what: "ReadAll with calibration");
                Assert.Equal("0.0", h.ParamList[new CId(1, 0, 0x07), eMode.Read].Data.ValueText);

                Static.mainConfig.Connection.ETH_Pass = "zle";
                h.ReadAll(true);
                Ui.WaitFor(() => events.Contains("error"), what: "the error");
            }
            finally
            {
                dm.Dispose();
            }
        }
    }

    [Fact]
    public void J8_Write_all_parameters()
    {
        using (Stand c = Stand.Controller())
        {
            dalleMex dm = Connect(c, Conn.Socket);
            try
            {
                List<string> events = new List<string>();
                cParamListHandling h = Handling(dm, events);
                h.ReadAll(true);
                Ui.WaitFor(() => events.Contains("completed"), what: "ReadAll");
                ((data_P_short)h.ParamList[new CId(1, 0, 0x28), eMode.Read].Data).Value = 70;
                ((data_P_double)h.ParamList[new CId(1, 0, 0x03), eMode.Read].Data).Value = -1.5;

                events.Clear();
                h.WriteAll(true);
                Ui.WaitFor(() => events.Contains("completed"), what: "WriteAll");
                Assert.Equal(h.ParamList.Count, h.ParamList.CountByStatus(eParamStatus.Saved));
                Assert.Equal(100.0, h.PercentageOfCompletion);

                events.Clear();
                h.ReadAll(true);
                Ui.WaitFor(() => events.Contains("completed"), what: "ReadAll again");
                Assert.Equal("70", h.ParamList[new CId(1, 0, 0x28), eMode.Read].Data.ValueText);
                Assert.Equal(-1.5, ((data_P_double)h.ParamList[new CId(1, 0, 0x03), eMode.Read].Data).Value);
            }
            finally
            {
                dm.Dispose();
            }
        }
    }

    static cFileDownloader Downloader(dalleMex dm, List<string> events)
    {
        cFileDownloader fd = Ui.Run(() => new cFileDownloader(dm));
        fd.FilePartDownloaded += (s, a) => events.Add("part");
        fd.FileDownloadComplete += (s, a) => events.Add("complete");
        fd.FileDownloadError += (s, a) => events.Add("error");
        fd.FileNotFoundError += (s, a) => events.Add("notfound");
        fd.DownloadInterrupted += (s, a) => events.Add("interrupted");
        fd.TimeOutError += (s, a) => events.Add("timeout");
        return fd;
    }

    [Fact]
    public void J10_One_file_from_the_card()
    {
        using (Stand c = Stand.Controller())
        {
            byte[] data = Enumerable.Range(0, 1300).Select(i => (byte)(i * 7)).ToArray();
            string name = "/www/" + Guid.NewGuid().ToString("N") + ".bin";
            Directory.CreateDirectory(Path.Combine(c.Card, "www"));
            File.WriteAllBytes(c.Card + name, data);
            List<string> events = new List<string>();

            dalleMex dm = Connect(c, Conn.HTTP);
            try
            {
                cFileDownloader fd = Downloader(dm, events);
                Ui.Run(() => fd.Download(name));
                Ui.WaitFor(() => events.Contains("complete"), what: "the download over HTTP");
                Assert.Equal(data, fd.GetData());
                Assert.Equal(100, fd.PercentComplette);
                events.Clear();
                Ui.Run(() => fd.Download("/www/none.bin"));
                Ui.WaitFor(() => events.Contains("error"), what: "the missing file over HTTP");

                // A controller that answers only after the ten seconds' wait: the download stays
                // timed out.
                TcpListener slow = new TcpListener(IPAddress.Loopback, 0);
                slow.Start();
                Static.mainConfig.Connection.ETH_HTTPPort = ((IPEndPoint)slow.LocalEndpoint).Port;
                events.Clear();
                Ui.Run(() => fd.Download(name));
                using (TcpClient late = slow.AcceptTcpClient())
                {
                    Ui.WaitFor(() => events.Contains("timeout"), 15000, "the timeout");
                    byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1\r\nConnection: close\r\n\r\nx");
                    try { late.GetStream().Write(reply, 0, reply.Length); }
                    catch (IOException) { }
                    System.Threading.Thread.Sleep(1000);
                }
                slow.Stop();
                Assert.Equal(cFileDownloader.eState.ErrorTimeOut, fd.Status);
                Assert.DoesNotContain("complete", Ui.Run(() => events.ToArray()));
                Static.mainConfig.Connection.ETH_HTTPPort = c.Ports["http"];
                fd.Dispose();
            }
            finally
            {
                dm.Dispose();
            }

            dm = Connect(c, Conn.RS232);
            try
            {
                events.Clear();
                cFileDownloader fd = Downloader(dm, events);
                Ui.Run(() => fd.Download(name));
                Ui.WaitFor(() => events.Contains("complete"), what: "the download over RS232");
                Assert.Equal(data, fd.GetData());
                Assert.Equal(3, events.Count(e => e == "part"));
                Assert.False(fd.IsChache);
                string saved = Path.Combine(c.Dir, "saved", "file.bin");
                fd.SaveToFile(saved);
                Assert.Equal(data, File.ReadAllBytes(saved));

                events.Clear();
                Ui.Run(() => fd.Download(name));
                Ui.WaitFor(() => events.Contains("complete"), what: "the cached download");
                Assert.True(fd.IsChache);
                Assert.Equal(data, fd.GetData());

                events.Clear();
                Ui.Run(() => fd.Download("/www/none.bin"));
                Ui.WaitFor(() => events.Contains("notfound"), what: "the missing file");
                System.Threading.Thread.Sleep(500);
                Assert.Equal(1, Ui.Run(() => events.Count(e => e == "notfound")));
                Assert.Equal(cFileDownloader.eState.ErrorFileNotFound, fd.Status);

                Ui.Run(() => { fd.Download(name + "x"); fd.Abort(); });
                Ui.WaitFor(() => events.Contains("interrupted"), what: "the abort");
                Assert.Equal(cFileDownloader.eState.ErrorDownloadInterrupted, fd.Status);
                fd.Dispose();
            }
            finally
            {
                dm.Dispose();
            }
        }
    }

    [Fact]
    public void J11_A_list_of_files_into_one_zip()
    {
        using (Stand c = Stand.Controller())
        {
            Directory.CreateDirectory(Path.Combine(c.Card, "arch"));
            File.WriteAllText(Path.Combine(c.Card, "a.txt"), "pierwszy");
            File.WriteAllBytes(Path.Combine(c.Card, "arch", "b.dat"), new byte[700]);
            dalleMex dm = Connect(c, Conn.Socket);
            try
            {
                List<string> events = new List<string>();
                cFileListDownloader list = Ui.Run(() => new cFileListDownloader(dm));
                list.OperationComplette += (s, a) => events.Add("complete");
                list.SaveEnable = true;
                list.SavePath = Path.Combine(c.Dir, "out");
                list.ZIP_Description = "opis";
                list.Add(new cFileListDownloader.cFile("/a.txt", "a.txt"));
                list.Add(new cFileListDownloader.cFile("/none.txt", "none.txt"));
                list.Add(new cFileListDownloader.cFile("/arch/b.dat", "arch/b.dat"));
                list.Add(new cFileListDownloader.cFile("/a.txt", "again.txt"));
                Assert.Equal(3, list.Count);
                Ui.Run(() => list.Start());
                Ui.WaitFor(() => events.Contains("complete"), what: "the list");

                Assert.Equal(new[] { cFileListDownloader.eState.Complette, cFileListDownloader.eState.NotFound, cFileListDownloader.eState.Complette },
                    Enumerable.Range(0, 3).Select(i => list[i].Status).ToArray());
                Assert.Equal("pierwszy", File.ReadAllText(Path.Combine(c.Dir, "out", "a.txt")));
                Assert.Equal(700, new FileInfo(Path.Combine(c.Dir, "out", "arch", "b.dat")).Length);
                using (ZipFile zip = new ZipFile(new MemoryStream(list.ZipData)))
                {
                    Assert.Equal(new[] { "description.txt", "email.txt", "a.txt", "arch/b.dat" }, zip.Cast<ZipEntry>().Select(e => e.Name));
                }
                list.Dispose();
            }
            finally
            {
                dm.Dispose();
            }
        }
    }

    [Fact]
    public void J12_Upload_and_delete_over_http()
    {
        using (Stand c = Stand.Controller())
        {
            Settings.For(Conn.HTTP, c);
            List<string> events = new List<string>();
            cHttpFileOperation fo = Ui.Run(() => new cHttpFileOperation());
            fo.FilePartUploaded += (s, a) => events.Add("part");
            fo.OperationComplete += (s, a) => events.Add("complete");
            fo.OperationError += (s, a) => events.Add("error");
            byte[] data = Enumerable.Range(0, 1500).Select(i => (byte)i).ToArray();

            fo.UploadData("/www/up.bin", data, true);
            Ui.WaitFor(() => events.Contains("complete"), what: "the upload");
            Assert.True(fo.LastStatus.Value);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(c.Card, "www", "up.bin")));
            Assert.True(events.Count(e => e == "part") >= 3);
            Assert.Equal(100, fo.PercentComplette);

            events.Clear();
            fo.DeleteData("/www/up.bin");
            Ui.WaitFor(() => events.Contains("complete"), what: "the delete");
            Assert.True(fo.LastStatus.Value);
            Assert.False(File.Exists(Path.Combine(c.Card, "www", "up.bin")));
            // No controller on the port: the delete fails and says so.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            Static.mainConfig.Connection.ETH_HTTPPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            fo.DeleteData("/www/up.bin");
            Assert.False(fo.LastStatus.Value);
            Static.mainConfig.Connection.ETH_HTTPPort = c.Ports["http"];
            fo.DeleteData("/www/up.bin");
            Ui.WaitFor(() => events.Contains("error"), what: "the missing file");
            Assert.Contains("404", fo.LastTextStatus);
        }
    }

    public static byte[] FlashZip(byte[] image, string version)
    {
        MemoryStream ms = new MemoryStream();
        using (ZipOutputStream zip = new ZipOutputStream(ms))
        {
            foreach (var entry in new Dictionary<string, byte[]>
            {
                { "APP_NAME", System.Text.Encoding.UTF8.GetBytes("Sterownik") },
                { "VERSION", System.Text.Encoding.UTF8.GetBytes(version) },
                { "VER_PC", System.Text.Encoding.UTF8.GetBytes("1.0.0.0") },
                { "DESC", System.Text.Encoding.UTF8.GetBytes("Nowy program") },
                { "DATE", System.Text.Encoding.UTF8.GetBytes("2026-12-01") },
                { "OUTPUT_CR.BIN", image }
            })
            {
                zip.PutNextEntry(new ZipEntry(entry.Key));
                zip.Write(entry.Value, 0, entry.Value.Length);
            }
        }
        return ms.ToArray();
    }

    [Fact]
    public void J13_Firmware_flashed_over_rs232()
    {
        using (Stand c = Stand.Controller("pagesize=128"))
        {
            byte[] image = Enumerable.Range(0, 1000).Select(i => (byte)(i % 251)).ToArray();
            string zipFile = Path.Combine(c.Dir, "flash.zip");
            File.WriteAllBytes(zipFile, FlashZip(image, "1.1.0.0"));
            cFlash.cFlashFile ff = cFlash.LoadFlashFile(zipFile);
            Assert.Equal(new Version(1, 1, 0, 0), ff.version);
            Assert.Equal("Nowy program", ff.Description);
            Assert.Null(cFlash.LoadFlash(new byte[] { 1, 2, 3 }));

            dalleMex dm = Connect(c, Conn.RS232);
            try
            {
                List<cFlash.eState> states = new List<cFlash.eState>();
                List<string> events = new List<string>();
                dm.FlashEvent += (s, a) => states.Add(a.NewState);
                dm.EnterFlashMode += (s, a) => events.Add("enter");
                dm.ExitFlashMode += (s, a) => events.Add("exit");
                Assert.True(dm.FlashPosible);
                Ui.Run(() => dm.Flash(ff));
                Ui.WaitFor(() => events.Contains("exit"), 30000, "the flash");
                Assert.Equal(cFlash.eState.Ready, states.Last());
                Assert.Contains(cFlash.eState.FlashProgress, states);
                Assert.Equal(image.Concat(Enumerable.Repeat((byte)0xFF, 1024 - 1000)), File.ReadAllBytes(Path.Combine(c.Card, "FLASH.BIN")));

                states.Clear();
                events.Clear();
                Ui.Run(() => { dm.Flash(cFlash.LoadFlash(FlashZip(image, "1.2.0.0"))); dm.FlashExit(); });
                Ui.WaitFor(() => events.Contains("exit"), what: "the break");
                Assert.Equal(new[] { "enter", "exit" }, events);
                Assert.Equal(cFlash.eState.ErrorBreak, states.Last());

                // The controller answers frames again.
                List<cCommand> done = new List<cCommand>();
                dm.CommandCompleted += (s, a) => done.Add(a.Command);
                dm.Send(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION));
                Ui.WaitFor(() => done.Count == 1, what: "a reply after flashing");
                Assert.Equal(eCommandStatus.Ok, done[0].Status);
            }
            finally
            {
                dm.Dispose();
            }
        }
    }
}
