using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using norriNia;
using norriNia.CFG;
using norriNia.Comm;
using norriNia.Command;
using norriNia.Data;
using norriNia.FileOperation;
using norriNia.Helpers;
using norriNia.Parametr;
using ICSharpCode.SharpZipLib.Zip;
using RenvaVik.Xml;
using Xunit;
using Conn = norriNia.CFG.mainConfig.sConnection.eConnectionType;

public class ProgramTests
{
    static byte Sum(params byte[] b)
    {
        byte s = 0;
        foreach (byte x in b) s += x;
        return s;
    }

    [Fact]
    public void J5_Command_catalogue()
    {
        cCommand read = cCommand.GetCmd(eCommandName.Get_TempZadCO);
        Assert.Equal("Odczyt: Temperatura zadana CO", read.Name);
        Assert.IsType<data_Empty>(read.SndData);
        Assert.IsType<data_P_short>(read.RcvData);
        Assert.Equal(2000, read.TimeOut);
        Assert.True(read.Cid == new CId(1, 0, 0x28));
        Assert.Equal(5000, cCommand.GetCmd(new CId(5, 0, 7)).TimeOut);
        Assert.Equal(eCommandName.CMD_CFG_VERSION, cCommand.GetCmd(5, 0, 2).CommandName);
        Assert.Null(cCommand.GetCmd(1, 0, 0x14));
        Assert.Throws<Exception>(() => cCommand.GetCmd(eCommandName.Set_TempZadCO, new data_P_double(1)));

        cCommand.AddCommandToList(new CId(0x20, 0, 1), typeof(data_P_OneByte), typeof(data_P_string), "Test");
        cCommand.AddCommandToList(new CId(0x20, 0, 1), typeof(data_Empty), typeof(data_Empty));
        cCommand added = cCommand.GetCmd(new CId(0x20, 0, 1), new data_P_OneByte(7));
        Assert.Equal("Test", added.Name);
        Assert.Equal(new byte[] { 0x3D, 1, 0, 0x20, 0, 1, 7, Sum(0x3D, 1, 0x20, 1, 7) }, added.BuildSendFrame().BuildSendData());
        cCommand clone = (cCommand)added.Clone();
        Assert.NotSame(added.SndData, clone.SndData);
        Assert.Equal("Test", clone.Name);
        Assert.Equal(2000, clone.TimeOut);
        Assert.Equal(added.BuildSendFrame().BuildSendData(), clone.BuildSendFrame().BuildSendData());

        byte[] raw = { 0x3D, 0, 0, 5, 0, 2, 0x44 };
        cCommand rawCmd = new cCommand(raw);
        Assert.Equal(raw, rawCmd.BuildSendFrame().BuildSendData());
        cFrame reply;
        cFrame.DecodeData(new cFrame(5, 0, 2, new byte[] { 0x31 }).BuildSendData(), out reply);
        rawCmd.ParseRxFrame(reply);
        Assert.Equal(reply.RxData, rawCmd.RxRawData);

        foreach (cFrame.eNAK_Error nak in Enum.GetValues(typeof(cFrame.eNAK_Error)))
            Assert.False(string.IsNullOrEmpty(cCommand.NakErrorToString(nak)));
        Assert.Equal(new[] { "Nieobsługiwana komenda", "Błąd dostepu do karty SD" },
            cCommand.ListNakErrorsToSrting(new[] { cFrame.eNAK_Error.ERR_BAD_CMD, cFrame.eNAK_Error.ERR_DISK_ERR }.ToList()));
        Assert.Null(cCommand.NakErrorToString((cFrame.eNAK_Error)0));
        Assert.Equal("Nieobsługiwana komenda, Brak dostepu do tego parametru (Autoryzacja)",
            new cCommand(1, 0, 0) { NAKError = new[] { cFrame.eNAK_Error.ERR_BAD_CMD, cFrame.eNAK_Error.ERR_NO_AUTH }.ToList() }.NakErrorsString);
    }

    [Fact]
    public void J5_Data_types()
    {
        // Every parameter type reads back its own data.
        for (int code = 0; code < 256; code++)
        {
            cCommand cmd = cCommand.GetCmd(1, 0, (byte)code);
            if (cmd == null) continue;
            byte[] data = cmd.RcvData.ToData();
            IBaseData again = cCommand.GetCmd(1, 0, (byte)code).RcvData;
            again.FromData(data);
            Assert.Equal(data, again.ToData());
            Assert.Equal(data, ((IBaseData)again.Clone()).ToData());
            Assert.NotNull(again.ValueText);
        }

        data_P_short s = new data_P_short();
        s.FromData(new byte[] { 100, 0, 0, 0, 50, 0, 10, 0 });
        Assert.Equal(50, s.Value);
        Assert.Throws<Exception>(() => s.FromData(new byte[3]));
        data_P_double d = new data_P_double();
        d.FromData(new byte[] { 215, 0 });
        Assert.Equal(21.5, d.Value);
        Assert.Equal(new byte[] { 0xDD, 0xFF }, new data_P_double(-3.5).ToData());

        Assert.Equal("Tryb ręczny", new data_TrybPracy(eTrybPracy.TrybReczny).ValueText);
        Assert.Equal("Tryb automatyczny", new data_TrybPracy(eTrybPracy.TrybAutomatyczny).ValueText);

        data_TabShort tab = new data_TabShort();
        tab.FromData(new byte[] { 1, 0, 0xFF, 0xFF });
        Assert.Equal(new short[] { 1, -1 }, tab.Value);
        Assert.Equal("1; -1", tab.ValueText);
        Assert.Throws<Exception>(() => tab.FromData(new byte[3]));

        byte[] week = new byte[168];
        week[24 + 6] = 1;
        data_P_Regulator reg = new data_P_Regulator();
        reg.FromData(week);
        Assert.Equal(eTempND.TempDzienna, reg.Value[1, 6]);
        Assert.Equal(eTempND.TempNocna, reg.Value[1, 5]);
        Assert.Equal(week, ((IBaseData)reg.Clone()).ToData());
        Assert.Equal('D', reg.ValueText[25 + 6]);
        Assert.Throws<Exception>(() => reg.FromData(new byte[24]));

        data_Credentials cred = new data_Credentials("user1", "pass1");
        data_Credentials back = new data_Credentials();
        back.FromData(cred.ToData());
        Assert.Equal("user1:pass1", back.ValueText);
        Assert.Equal(30, cred.ToData().Length);
        Assert.Throws<Exception>(() => new data_Credentials("us:r", "pass1").ToData());
        back.FromData(new byte[] { 0x41 });
        Assert.Equal("default:default", back.ValueText);

        data_MacAddress mac;
        Assert.True(data_MacAddress.TryParse("00-11-22-aa-bb-cc", out mac));
        Assert.Equal("00:11:22:AA:BB:CC", mac.ValueText);
        Assert.False(data_MacAddress.TryParse("00:11", out mac));

        data_P_TimeDate time = new data_P_TimeDate();
        time.FromData(new data_P_TimeDate(new DateTime(2026, 12, 5, 14, 30, 15)).ToData());
        Assert.Equal(new DateTime(2026, 12, 5, 14, 30, 15), time.DateAndTime);

        data_DiskFileInfo info = new data_DiskFileInfo();
        info.FromData(new byte[] { 0x10, 0x27, 0, 0, 0x85, 0x5D, 0xCF, 0x73, 0x20 });
        Assert.Equal(10000, info.FileSize);
        Assert.Equal(new DateTime(2026, 12, 5, 14, 30, 30), info.FileDateTime);
        Assert.Equal(new byte[] { 0, 2, 0, 0, 0, 1, 0x2F, 0x61, 0 }, ((IBaseData)new data_DiskFile { File = "/a", Index = 512, Length = 256 }.Clone()).ToData());

        byte[] status = new byte[76];
        status[1] = 0;
        status[2] = 1;
        Array.Copy(BitConverter.GetBytes((short)215), 0, status, 10, 2);
        status[26] = 0;
        new byte[] { 26, 12, 5, 14, 30, 15 }.CopyTo(status, 36);
        status[32] = 0x05;
        data_Status st = new data_Status();
        st.FromData(status);
        Assert.Equal(21.5f, st.TEMP_WEW.Value);
        Assert.Equal(data_Status.AI_STATE.AI_NONE, st.TEMP_ZEW.State);
        Assert.Equal(eTrybPracy.TrybReczny, st.TrybPracy);
        Assert.Equal(new DateTime(2026, 12, 5, 14, 30, 15), st.DateAndTime);
        Assert.Equal(new[] { eAlarmy.AL_TERMIK_CO, eAlarmy.AL_USZK_CZ_CO }, st.GetAlarmList());
        Assert.Equal(st.ValueText, ((data_Status)st.Clone()).ValueText);
    }

    [Fact]
    public void J5_cFrame_round_trip_and_statuses()
    {
        byte[] f = new cFrame(1, 0, 0x28, new byte[] { 65, 0 }).BuildSendData();
        Assert.Equal(new byte[] { 0x3D, 2, 0, 1, 0, 0x28, 65, 0, Sum(0x3D, 2, 1, 0x28, 65) }, f);
        Assert.Equal(new byte[] { 0x3D, 0, 0, 5, 0, 2, Sum(0x3D, 5, 2) }, new cFrame(5, 0, 2).BuildSendData());

        cFrame rx;
        Assert.Equal(cFrame.eFrameCheckStatus.Ok, cFrame.DecodeData(f.Concat(new byte[] { 9, 9 }).ToArray(), out rx));
        Assert.Equal(new byte[] { 65, 0 }, rx.Data);
        Assert.Equal(f, rx.RxData);

        byte[] nak = { 0x21, 2, 0, 1, 0, 0x28, 6, 8, Sum(0x21, 2, 1, 0x28, 6, 8) };
        Assert.Equal(cFrame.eFrameCheckStatus.Error_NAK, cFrame.DecodeData(nak, out rx));
        Assert.Equal(new[] { cFrame.eNAK_Error.ERR_DISK_ERR, cFrame.eNAK_Error.ERR_WRONG_DATA }, rx.NAK_Errors.ToArray());

        Assert.Equal(cFrame.eFrameCheckStatus.Error_WrongUserPassword, cFrame.DecodeData(new byte[] { 4, 0, 1 }, out rx));
        Assert.Null(rx);
        Assert.Equal(cFrame.eFrameCheckStatus.Incomplete, cFrame.DecodeData(new byte[0], out rx));
        Assert.Equal(cFrame.eFrameCheckStatus.Incomplete, cFrame.DecodeData(f.Take(7).ToArray(), out rx));
        f[8]++;
        Assert.Equal(cFrame.eFrameCheckStatus.Error_CheckSum, cFrame.DecodeData(f, out rx));
        Assert.Null(rx);
        Assert.Equal(cFrame.eFrameCheckStatus.Error_Start, cFrame.DecodeData(new byte[] { 0x55, 0, 0, 0, 0, 0, 0x55 }, out rx));
    }

    [Fact]
    public void J9_Parameter_file()
    {
        Static.mainConfig = new mainConfig(new XmlConfig(new MemoryStream()));
        string file = Path.GetTempFileName();
        dalleMex dm = Ui.Run(() => new dalleMex());
        try
        {
            Version v = new Version(1, 2, 3, 4);
            cParamListHandling h = new cParamListHandling(dm);
            h.ParamList = new cParamList(cParamList.GetParamZestaw(v, true));
            h.ParamList.Info.Wersja = v;
            for (int i = 0; i < h.ParamList.Count; i++)
            {
                // As a read from the controller fills it.
                h.ParamList[i].Data = h.ParamList[i].ReadCMD().RcvData;
                h.ParamList[i].Data.FromData(h.ParamList[i].Data.ToData());
                h.ParamList[i].Status = eParamStatus.Loaded;
            }
            ((data_P_short)h.ParamList[new CId(1, 0, 0x28), eMode.Read].Data).Value = 70;
            ((data_P_IP)h.ParamList[new CId(2, 0, 0x2D), eMode.Write].Data).ipaddress = IPAddress.Parse("192.168.1.10");
            h.SaveToFile(file);

            cParamListHandling loaded = new cParamListHandling(dm);
            loaded.LoadFromFile(file);
            Assert.Equal(v, loaded.ParamList.Info.Wersja);
            Assert.Equal(h.ParamList.Count, loaded.ParamList.Count);
            for (int i = 0; i < h.ParamList.Count; i++)
                Assert.Equal(h.ParamList[i].Data.ToData(), loaded.ParamList[i].Data.ToData());
            Assert.Equal("70", loaded.ParamList[new CId(1, 0, 0x28), eMode.Read].Data.ValueText);
            Assert.Equal(v, loaded.GetInfoFromFile(file).Value.Wersja);

            loaded.LoadFromStream(new MemoryStream(new byte[] { 1, 2, 3 }));
            Assert.Null(loaded.ParamList);
            // A file that names a type no parameter has: the type is never built.
            MemoryStream foreign = new MemoryStream();
            using (ZipOutputStream zip = new ZipOutputStream(foreign) { IsStreamOwner = false })
            {
                zip.PutNextEntry(new ZipEntry("param_0.param"));
                new BinaryFormatter().Serialize(zip, new Foreign());
            }
            foreign.Position = 0;
            loaded.LoadFromStream(foreign);
            Assert.False(Foreign.Built);
            Assert.Equal(0, loaded.ParamList.Count);
            File.WriteAllText(file, "nie zip");
            Assert.Null(loaded.GetInfoFromFile(file));
        }
        finally
        {
            dm.Dispose();
            File.Delete(file);
        }
    }

    [Serializable]
    public class Foreign
    {
        public static bool Built;
        [OnDeserialized]
        void Done(StreamingContext c) { Built = true; }
    }

    static byte[] Archive(cArchiveBase.eArchiveType type, byte major, byte minor, int length)
    {
        byte[] a = new byte[length];
        a[0] = (byte)type;
        a[1] = minor;
        a[2] = major;
        a[3] = 26;
        a[4] = 12;
        a[5] = 5;
        System.Text.Encoding.ASCII.GetBytes("1.2.3.4").CopyTo(a, 6);
        return a;
    }

    static void Time3(byte[] a, int i, int day, int h, int m, int s)
    {
        int t = (day << 17) | (h << 12) | (m << 6) | s;
        a[i] = (byte)t;
        a[i + 1] = (byte)(t >> 8);
        a[i + 2] = (byte)(t >> 16);
    }

    [Fact]
    public void J14_Archives()
    {
        byte[] analog = Archive(cArchiveBase.eArchiveType.Analog, 0, 4, 2 * 34560 + 64);
        analog[38] = 30;
        BitConverter.GetBytes((short)455).CopyTo(analog, 64 + 12);
        BitConverter.GetBytes((short)-30584).CopyTo(analog, 64 + 24 + 12);
        BitConverter.GetBytes((short)215).CopyTo(analog, 64 + 22);
        cArchiwumAnalog an = new cArchiwumAnalog(analog);
        Assert.Equal(new Version(1, 2, 3, 4), an.DeviceVersion);
        Assert.Equal(new Version(0, 4, 0, 0), an.FileVersion);
        var co = an.GetData(eArchiveAnalog.TEMP_CO);
        Assert.Equal(2880, co.Count);
        Assert.Equal(45.5, co[0].Value);
        Assert.Null(co[1].Value);
        Assert.Equal(new DateTime(2026, 12, 5, 0, 0, 30), co[1].Time);
        Assert.Equal(21.5, an.GetData(eArchiveAnalog.TEMP_ZadanaRegPodl)[0].Value);
        Assert.Empty(an.GetData(eArchiveAnalog.OBROTY_PODAJNIKA_NA_MIN));
        Assert.Empty(new cArchiwumAnalog(Archive(cArchiveBase.eArchiveType.Analog, 0, 1, 28864)).GetData(eArchiveAnalog.TEMP_ZadanaRegPok));
        Assert.Contains("Nieobsługiwana wersja", Assert.Throws<Exception>(() => new cArchiwumAnalog(Archive(cArchiveBase.eArchiveType.Analog, 0, 5, 100))).Message);
        Assert.Throws<Exception>(() => new cArchiwumAnalog(Archive(cArchiveBase.eArchiveType.Analog, 0, 1, 100)));
        Assert.Throws<Exception>(() => new cArchiwumAnalog(Archive(cArchiveBase.eArchiveType.Alarms, 0, 1, 28864)));
        Assert.Throws<Exception>(() => new cArchiveStatus(new byte[10]));

        byte[] alarms = Archive(cArchiveBase.eArchiveType.Alarms, 0, 1, 64 + 16);
        Time3(alarms, 64, 5, 14, 30, 15);
        BitConverter.GetBytes(0x10).CopyTo(alarms, 67);
        alarms[71] = 1;
        cArchiwumAlarmow al = new cArchiwumAlarmow(alarms);
        Assert.Equal(2, al.Count);
        Assert.Equal(new DateTime(2026, 12, 5, 14, 30, 15), al[0].Time);
        Assert.Equal(0x10, al[0].AlarmState);
        Assert.Equal(1, al[0].EventState);
        Assert.Throws<Exception>(() => new cArchiwumAlarmow(Archive(cArchiveBase.eArchiveType.Access, 0, 1, 64)));

        byte[] access = Archive(cArchiveBase.eArchiveType.Access, 0, 1, 64 + 7);
        Time3(access, 64, 4, 8, 0, 1);
        new byte[] { 192, 168, 1, 20 }.CopyTo(access, 67);
        cArchiveAccess ac = new cArchiveAccess(access);
        Assert.Equal("08:00:01 : 192.168.1.20", ac[0].ToString());
        Assert.Equal(new DateTime(2026, 12, 4, 8, 0, 1), ac[0].Time);

        cArchiveChanges.cParams[] list = cArchiveChanges.GetList(new Version(1, 2, 3, 4));
        int last = list.Length - 1;
        byte[] memory = Archive(cArchiveBase.eArchiveType.Memory, 0, 1, 64 + list[last].index + list[last].DataLength);
        int at = Array.FindIndex(cParamList.GetParamZestaw(null, true), c => c == 0x28);
        BitConverter.GetBytes((short)70).CopyTo(memory, 64 + list[at].index);
        cArchiveMemory mem = new cArchiveMemory(memory);
        Assert.Equal("70", mem.Params[at].Value.ValueText);
        Assert.Equal(list.Length, mem.Params.Length);
        Assert.Equal(list[at - 1].index + list[at - 1].DataLength, list[at].index);
        Assert.Throws<Exception>(() => new cArchiveMemory(Archive(cArchiveBase.eArchiveType.Status, 0, 1, 64)));
        Assert.Equal(new DateTime(2026, 12, 5), new cArchiveStatus(Archive(cArchiveBase.eArchiveType.Status, 0, 1, 64)).FileDatetime);

        DateTime day = new DateTime(2026, 12, 5);
        Assert.Equal("/arch/2026/12/arch05.dat", cArchiwumAnalog.GetFileName(day));
        Assert.Equal("arch\\2026\\12\\arch05.dat", cArchiwumAnalog.GetFileNameLocal(day));
        Assert.Equal("/arch/2026/12/alarms.dat", cArchiwumAlarmow.GetFileName(day));
        Assert.Equal("/arch/2026/12/access.dat", cArchiveAccess.GetFileName(day));
        Assert.Equal("arch\\2026\\12\\memory05.dat", cArchiveMemory.GetFileNameLocal(day));
        Assert.Equal("/arch/2026/12/status05.dat", cArchiveStatus.GetFileName(day));
    }

    [Fact]
    public void J18_mainConfig_and_speed_connections()
    {
        MemoryStream ms = new MemoryStream();
        XmlConfig xml = new XmlConfig(ms);
        xml.SetValue("Connection", "ConnectionType", 2);
        xml.SetValue("Connection", "FileDownloadPackSize", 1000);
        xml.SetValue("Service", "UpdateHashXmlPC", "abc");
        mainConfig cfg = new mainConfig(xml);
        Assert.Equal(Conn.Socket, cfg.Connection.ConnectionType);
        Assert.Equal(512, cfg.Connection.FileDownloadPackSize);
        Assert.Equal("abc", cfg.Main.UpdateHashXmlPC);
        Assert.True(xml.CreateIfMissing);
        XmlConfig written = new XmlConfig(ms) { CreateIfMissing = false };
        Assert.Equal("admin", written.GetValue("Connection", "ETH_User", ""));
        Assert.Equal("-", written.GetValue("Service", "UpdateWWWXml", "-"));
        Assert.Equal("YWRtaW46YWRtaW4=", cfg.Connection.ETHUserPassToBase64);

        cfg.Connection.ETH_Host = "";
        cfg.Connection.ETH_HTTPPort = 8080;
        cfg.Main.AutoCheckUpdatesFrequency = 2000;
        cfg.Save();
        mainConfig loaded = new mainConfig(new XmlConfig(ms));
        Assert.Equal("127.0.0.1", loaded.Connection.ETH_Host);
        Assert.Equal(8080, loaded.Connection.ETH_HTTPPort);
        Assert.Equal(1440.0, loaded.Main.AutoCheckUpdatesFrequency);

        mainConfig.sConnection b = new mainConfig.sConnection { ConnectionName = "b", ConnectionType = Conn.HTTP, ETH_Host = "10.0.0.1" };
        mainConfig.sConnection a = (mainConfig.sConnection)b.Clone();
        a.ConnectionName = "a";
        a.ETH_Port = 1;
        Assert.True(a.IsTheSameAs(b));
        Assert.True(a.CompareTo(b) < 0);
        a.ETH_User = "x";
        Assert.False(a.IsTheSameAs(b));
        Assert.Equal("HTTP, 10.0.0.1:80, User:admin", b.ToString());
        Assert.Equal("RS232, COM1", new mainConfig.sConnection().ToString());
        Assert.Equal("Socket, 127.0.0.1:32025", new mainConfig.sConnection { ConnectionType = Conn.Socket }.ToString());

        string file = Path.GetTempFileName();
        try
        {
            cfg.Main.SpeedConnectionList.List.AddRange(new[] { b, a });
            cfg.SaveSpeedConnections(file);
            loaded.LoadSpeedConnections(file);
            Assert.Equal(new[] { "a", "b" }, loaded.Main.SpeedConnectionList.List.Select(c => c.ConnectionName));
            Assert.True(loaded.Main.SpeedConnectionList.List[1].IsTheSameAs(b));
            loaded.LoadSpeedConnections(file + ".none");
            Assert.Equal(2, loaded.Main.SpeedConnectionList.List.Count);
        }
        finally
        {
            File.Delete(file);
        }
    }

    public class TestWindow : Form
    {
        public TestWindow(dalleMex dallemex)
        {
            Name = "TestWindow";
        }
    }

    [Fact]
    public void J19_cForms_and_helpers()
    {
        Static.mainConfig = new mainConfig(new XmlConfig(new MemoryStream()));
        Ui.Run(() =>
        {
            cForms forms = new cForms(null, null);
            Form first = forms.AddForm(typeof(TestWindow));
            Assert.Same(first, forms.AddForm(typeof(TestWindow)));
            Assert.True(forms.IsOpen(typeof(TestWindow)));
            first.Location = new Point(123, 45);
            first.Size = new Size(300, 200);
            forms.CloseAll();
            Assert.False(forms.IsOpen(typeof(TestWindow)));
            Assert.Equal(0, forms.Count);

            Form second = forms.AddForm(typeof(TestWindow));
            Assert.NotSame(first, second);
            Assert.Equal(new Point(123, 45), second.Location);
            Assert.Equal(new Size(300, 200), second.Size);
            second.Close();
            forms.ResetLayout();
            Form third = forms.AddForm(typeof(TestWindow));
            Assert.NotEqual(FormStartPosition.Manual, third.StartPosition);
            forms.CloseAll();
        });

        Rectangle r = new Rectangle(1, 2, 30, 40);
        Assert.Equal(r, new cResizer(new Size(100, 100)).Resize(r));
        data_P_short xml = data_P_short.LoadFromXML(new data_P_short(12) { Minimum = 5 }.GetXMLString());
        Assert.Equal(12, xml.Value);
        Assert.Equal(-32768, xml.Minimum);
        Assert.Equal(12, ((data_P_short)new System.Xml.Serialization.XmlSerializer(typeof(data_P_short)).Deserialize(new data_P_short(12).GetXMLStream())).Value);
    }
}
