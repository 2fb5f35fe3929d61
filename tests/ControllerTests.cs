using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using norriNia;
using norriNia.Command;
using norriNia.Comm;
using norriNia.Data;
using RenvaVik.Controls;
using RenvaVik.Xml;
using Xunit;
using Conn = norriNia.CFG.mainConfig.sConnection.eConnectionType;

public class ControllerTests
{
    /// <summary>
    /// One line to the controller's stand-in, as the program uses it: the version, the status, a
    /// parameter written and read back, a NAK, and a stand-in that stops answering and comes back.
    /// </summary>
    static void Exercise(Conn type)
    {
        using (Stand c = Stand.Controller("version=1.2.3.4"))
        {
            Settings.For(type, c);
            List<cCommand> done = new List<cCommand>();
            List<string> events = new List<string>();
            dalleMex dm = Ui.Run(() => new dalleMex());
            try
            {
                dm.CommandCompleted += (s, a) => done.Add(a.Command);
                dm.Connected += (s, a) => events.Add("Connected");
                dm.Disconnected += (s, a) => events.Add("Disconnected");
                dm.LogAdd += (s, a) => events.Add(a.LogText);
                Assert.True(Ui.Run(() => dm.Connect()));

                dm.Send(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION));
                dm.SendNow(cCommand.GetCmd(eCommandName.GetStatus), "status");
                dm.Send(cCommand.GetCmd(eCommandName.Set_TempZadCO, new data_P_short(65)), false, "write");
                dm.Send(cCommand.GetCmd(eCommandName.Get_TempZadCO), true, "read");
                dm.Send(cCommand.GetCmd(eCommandName.Get_TempZadCO), true, "skipped");
                dm.Send(new cCommand(2, 0, 0x18) { SndData = new data_TabShort(new short[] { 1, 2, 3 }) }, "nak");
                Ui.WaitFor(() => done.Count == 5, what: "five replies");

                // The worker may already hold the version when the status is put first.
                cCommand nak = done.Single(d => d.ID == "nak");
                Assert.All(done.Where(d => d != nak), cmd => Assert.Equal(eCommandStatus.Ok, cmd.Status));
                Assert.Equal(21.5f, ((data_Status)done.Single(d => d.ID == "status").RcvData).TEMP_WEW.Value);
                Assert.Equal(new Version(1, 2, 3, 4), dm.DeviceVersion);
                Assert.Equal(65, ((data_P_short)done.Single(d => d.ID == "read").RcvData).Value);
                Assert.Equal(eCommandStatus.ErrorNAK, nak.Status);
                Assert.Equal(cFrame.eNAK_Error.ERR_WRONG_DATA, nak.NAKError.Single());
                Assert.Equal("Bład w polu DATA", nak.NakErrorsString);
                Assert.Equal(eConnectionStatus.Ok, dm.ConnectionStatus);
                Assert.Contains("Connected", events);
                Assert.Contains("Połączenie zostało otwarte.", events);
                Assert.True(dm.Statistics.FramesSend >= 5);
                Assert.StartsWith(type.ToString(), dm.ConnectionInfo);

                // The stand-in stops answering: the command times out and the connection is lost,
                // then it answers again and the connection comes back.
                c.Signal("STOP");
                cCommand probe = cCommand.GetCmd(eCommandName.CMD_CFG_VERSION);
                probe.TimeOut = 0;
                dm.Send(probe);
                Ui.WaitFor(() => done.Count == 6 && events.Contains("Disconnected") && dm.ConnectionStatus == eConnectionStatus.NotConnect, 20000, "the timeout");
                Assert.Equal(eCommandStatus.ErrorTimeOut, done[5].Status);
                c.Signal("CONT");
                events.Clear();
                Ui.WaitFor(() =>
                {
                    if (dm.CommandList.Count == 0) dm.Send(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION));
                    return events.Contains("Connected") && dm.ConnectionStatus == eConnectionStatus.Ok;
                }, 20000, "the reconnect");

                if (type == Conn.HTTP)
                {
                    Static.mainConfig.Connection.ETH_Pass = "zle";
                    dm.Send(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION));
                    Ui.WaitFor(() => dm.ConnectionStatus == eConnectionStatus.ErrorLoginPassword, what: "the wrong password");
                }
            }
            finally
            {
                dm.Dispose();
            }
        }
    }

    [Fact]
    public void J1_The_main_window_connects()
    {
        using (Stand c = Stand.Controller())
        {
            string folder = Path.Combine(c.Dir, "settings");
            XmlConfig xml = new XmlConfig(Path.Combine(folder, "norriNia.xml"));
            xml.SetValue("Connection", "ConnectionType", (int)Conn.HTTP);
            xml.SetValue("Connection", "ETH_HTTPPort", c.Ports["http"]);

            Thread program = new Thread(() => typeof(dalleMex).Assembly.EntryPoint.Invoke(null, new object[] { new[] { folder } }));
            program.SetApartmentState(ApartmentState.STA);
            program.Start();
            Form main = null;
            Ui.WaitFor(() => (main = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is MainForm)) != null, what: "the main window");
            Func<Func<object>, object> on = f => main.Invoke(f);
            DateTime end = DateTime.Now.AddSeconds(15);
            while (!(bool)on(() => main.Controls.OfType<Dioda>().Single().DiodeState) && DateTime.Now < end)
                Thread.Sleep(50);

            Assert.True((bool)on(() => main.Controls.OfType<Dioda>().Single().DiodeState));
            Assert.Equal("HTTP 127.0.0.1:" + c.Ports["http"], on(() => main.Controls.OfType<BelkaGradient>().Single().BG_Text));
            // Under Mono every posted event runs on the first UI thread, here the tests' own, so
            // the log may grow while it is read; it is read again then.
            string[] lines = null;
            for (int i = 0; lines == null; i++)
                try { lines = (string[])on(() => main.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray()); }
                catch (InvalidOperationException) when (i < 20) { }
            Assert.Contains(lines, l => l.EndsWith("Nawiązano połaczenie ze sterownikiem."));
            on(() => { main.Close(); return null; });
            Assert.True(program.Join(10000));

            Assert.Contains("Nawiązano połaczenie ze sterownikiem.", File.ReadAllText(Path.Combine(folder, "norriNia.log"), System.Text.Encoding.GetEncoding("windows-1250")));
            Assert.Contains("ETH_User", File.ReadAllText(Path.Combine(folder, "norriNia.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "SpeedConnections.dat")));
        }
    }

    [Fact]
    public void J2_Commands_over_http()
    {
        Exercise(Conn.HTTP);

        // A version text that is no version: the reply completes and the next command goes out.
        using (Stand c = Stand.Controller("version=v1"))
        {
            Settings.For(Conn.HTTP, c);
            List<cCommand> done = new List<cCommand>();
            dalleMex dm = Ui.Run(() => new dalleMex());
            try
            {
                dm.CommandCompleted += (s, a) => done.Add(a.Command);
                Ui.Run(() => dm.Connect());
                dm.Send(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION));
                dm.Send(cCommand.GetCmd(eCommandName.GetStatus));
                Ui.WaitFor(() => done.Count == 2, what: "both replies");
                Assert.Equal("v1", done[0].RcvData.ToString());
            }
            finally
            {
                dm.Dispose();
            }
        }
    }

    [Fact]
    public void J3_Commands_over_rs232()
    {
        Exercise(Conn.RS232);
    }

    [Fact]
    public void J4_Commands_over_the_socket()
    {
        Exercise(Conn.Socket);
    }
}
