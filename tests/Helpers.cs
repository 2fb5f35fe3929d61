/*
 * What the tests share: one UI thread with a Windows Forms message loop, on which the program's
 * objects are made as the main window makes them (their events come back on it), the stand-ins
 * started as processes, and settings that point the program at them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using norriNia;
using norriNia.CFG;
using RenvaVik.Xml;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Ui
{
    static readonly SynchronizationContext context = Start();

    static SynchronizationContext Start()
    {
        SynchronizationContext ctx = null;
        Exception error = null;
        ManualResetEvent ready = new ManualResetEvent(false);
        Thread th = new Thread(() =>
        {
            // A display that fails to open is thrown to the tests: unhandled here, it left the
            // runner hanging in its exit, and tests/run.sh never ran the tests once more.
            try { ctx = new WindowsFormsSynchronizationContext(); }
            catch (Exception e) { error = e; ready.Set(); return; }
            SynchronizationContext.SetSynchronizationContext(ctx);
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        th.SetApartmentState(ApartmentState.STA);
        th.Start();
        ready.WaitOne();
        if (error != null) throw new Exception("The UI thread did not start", error);
        return ctx;
    }

    public static T Run<T>(Func<T> f)
    {
        T result = default(T);
        Exception error = null;
        context.Send(_ => { try { result = f(); } catch (Exception e) { error = e; } }, null);
        if (error != null) throw new Exception("On the UI thread", error);
        return result;
    }

    public static void Run(Action a)
    {
        Run(() => { a(); return 0; });
    }

    /// <summary>Waits, letting the UI thread run the events, until the condition holds.</summary>
    public static void WaitFor(Func<bool> condition, int ms = 15000, string what = "condition")
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        while (!Run(condition))
        {
            if (DateTime.Now > end) throw new TimeoutException("Timed out waiting for " + what);
            Thread.Sleep(20);
        }
    }
}

/// <summary>A stand-in started as a process; it prints "ready" and its ports when it listens.</summary>
class Stand : IDisposable
{
    public static readonly string Bin = Path.GetDirectoryName(typeof(Stand).Assembly.Location);
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "norriNia-test-" + Guid.NewGuid().ToString("N"));
    public readonly Dictionary<string, int> Ports = new Dictionary<string, int>();
    private readonly List<Process> processes = new List<Process>();
    private readonly List<string> folders = new List<string>();
    private Process stand;

    public Stand(string exe, params string[] args)
    {
        Directory.CreateDirectory(Dir);
        stand = Start("mono", Path.Combine(Bin, exe) + " " + string.Join(" ", args).Replace("$DIR", Dir), true);
        string line = stand.StandardOutput.ReadLine();
        if (line == null || !line.StartsWith("ready")) throw new Exception(exe + " did not start: " + stand.StandardError.ReadToEnd());
        foreach (string part in line.Split(' '))
            if (part.Contains("=")) Ports[part.Split('=')[0]] = int.Parse(part.Split('=')[1]);
    }

    /// <summary>The controller's stand-in on HTTP, the socket and a serial line made by socat.</summary>
    public static Stand Controller(params string[] args)
    {
        string dir = Path.Combine(Path.GetTempPath(), "norriNia-tty-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Process socat = Start("socat", "pty,raw,echo=0,link=" + dir + "/program pty,raw,echo=0,link=" + dir + "/controller", false);
        for (int i = 0; i < 100 && !File.Exists(dir + "/controller"); i++) Thread.Sleep(20);
        List<string> all = new List<string>(args) { "http=0", "socket=0", "card=$DIR/card", "serial=" + dir + "/controller" };
        Stand s = new Stand("Controller.exe", all.ToArray());
        s.processes.Add(socat);
        s.folders.Add(dir);
        s.SerialPort = dir + "/program";
        return s;
    }

    public string SerialPort;

    /// <summary>
    /// The update server's stand-in on the port that http_proxy names, as tests/run.sh sets it:
    /// the program's WebClient reaches go.updates.example through it.
    /// </summary>
    public static Stand Updates()
    {
        string proxy = Environment.GetEnvironmentVariable("http_proxy");
        if (proxy == null) throw new Exception("http_proxy must name the update server's stand-in, as tests/run.sh sets it");
        return new Stand("UpdateServer.exe", "port=" + new Uri(proxy).Port, "folder=$DIR");
    }

    public string Card
    {
        get { return Path.Combine(Dir, "card"); }
    }

    static Process Start(string file, string args, bool redirect)
    {
        ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = redirect, RedirectStandardError = redirect };
        return Process.Start(psi);
    }

    /// <summary>Stops or resumes the stand-in, so that it takes connections but answers nothing.</summary>
    public void Signal(string signal)
    {
        Process.Start("kill", "-" + signal + " " + stand.Id).WaitForExit();
        // The signal takes effect when the stand-in is next scheduled; wait until it has.
        for (int i = 0; i < 250 && (File.ReadAllText("/proc/" + stand.Id + "/stat").Split(' ')[2] == "T") != (signal == "STOP"); i++)
            Thread.Sleep(20);
    }

    public void Dispose()
    {
        processes.Add(stand);
        foreach (Process p in processes)
        {
            try { p.Kill(); p.WaitForExit(2000); } catch (InvalidOperationException) { } catch (System.ComponentModel.Win32Exception) { } // already gone
        }
        folders.Add(Dir);
        foreach (string d in folders)
            Directory.Delete(d, true);
    }
}

static class Settings
{
    /// <summary>Settings on an XmlConfig in memory, pointing at the stand-in, as Static.mainConfig.</summary>
    public static mainConfig For(mainConfig.sConnection.eConnectionType type, Stand controller)
    {
        mainConfig cfg = new mainConfig(new XmlConfig(new MemoryStream()));
        cfg.AppDataPath = controller.Dir;
        cfg.Main.AutoCheckUpdates = false;
        cfg.Connection.ConnectionType = type;
        cfg.Connection.ETH_HTTPPort = controller.Ports["http"];
        cfg.Connection.ETH_Port = controller.Ports["socket"];
        cfg.Connection.RS232_PortName = controller.SerialPort;
        Static.mainConfig = cfg;
        return cfg;
    }
}
