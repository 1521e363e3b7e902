using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Headless;
using DorbeTix.Helpers;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(DorbeTix.Tests.StandIns))]
// One app (and one DI host) for the whole run, as the program has.
[assembly: Avalonia.Headless.AvaloniaTestIsolation(Avalonia.Headless.AvaloniaTestIsolationLevel.PerAssembly)]
// The tests share that app, the host state and the printers: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorbeTix.Tests;

/// <summary>
/// Starts what the tests need, once per run: the app (headless), the server stand-in with the app's
/// server setting pointed at it, the Windows-host stand-in's state folder and programs, and printers
/// on demand. Everything it starts ends with the test run.
/// </summary>
public sealed class StandIns
{
    public static readonly string Root = FindRoot();
    public static readonly string Work = Directory.CreateTempSubdirectory("dorbetix-tests").FullName;
    private static readonly List<Process> Started = new();
    private static readonly Lazy<string> LazyServer = new(StartServer);

    public static AppBuilder BuildAvaloniaApp()
    {
        // The native stand-ins read the C environment, so the state folder is set there too.
        Setenv("WINHOST_DIR", Path.Combine(Work, "winhost"));
        Directory.CreateDirectory(Path.Combine(Work, "winhost"));
        Setenv("PATH", Path.Combine(Root, "stubs/winhost/bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Setenv("MELTEVIA_DIR", Path.Combine(Work, "meltevia"));
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Started.ForEach(p => { try { p.Kill(true); } catch { } });
        // The app reads its settings at start: the whole run talks to the server stand-in, in Chinese,
        // with the account file as shipped (no saved login).
        var config = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Models.BaseConfigs.AppConfig.SavePath));
        (config["Server"], config["Language"]) = (LazyServer.Value, "zh-CN");
        File.WriteAllText(Models.BaseConfigs.AppConfig.SavePath, config.ToString());
        File.Copy(Path.Combine(Root, "DorbeTix/AccountPassword.xml"), "AccountPassword.xml", true);
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    /// <summary>The server stand-in's root URL; the app's server setting points at it.</summary>
    public static string Server
    {
        get
        {
            GlobalData.AppConfig.Server = LazyServer.Value;
            return LazyServer.Value;
        }
    }

    public static string WinhostDir => Environment.GetEnvironmentVariable("WINHOST_DIR")!;

    /// <summary>Starts a stand-in printer; returns its TCP and UDP ports.</summary>
    public static (int Tcp, int Udp) StartPrinter(string model, string serial, string version = "V1.0", params string[] more)
    {
        int tcp = FreePort(), udp = FreePort();
        Start("stubs/printer/bin/Debug/net10.0/Printer.dll", ["--tcp", $"{tcp}", "--udp", $"{udp}", "--model", model, "--serial", serial,
            "--machine-code", "MC" + serial, "--version", version, "--firmware-file", Path.Combine(Work, serial + ".bin"),
            "--state-file", Path.Combine(Work, serial + ".state"), .. more], $"{tcp}");
        return (tcp, udp);
    }

    /// <summary>Runs the Windows-host stand-in's control script (plug, unplug, bt, job).</summary>
    public static string Winhost(params string[] args)
    {
        var p = Process.Start(new ProcessStartInfo(Path.Combine(Root, "stubs/winhost/winhost"), args) { RedirectStandardOutput = true })!;
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output.Trim();
    }

    public static string WinhostState(string file) => File.Exists(Path.Combine(WinhostDir, file)) ? File.ReadAllText(Path.Combine(WinhostDir, file)) : "";

    /// <summary>One of the server stand-in's stores (GET /_state/name), as JSON.</summary>
    public static string ServerState(string name) => new HttpClient().GetStringAsync($"{Server}/_state/{name}").Result;

    public static string ServerPost(string pathAndQuery) => new HttpClient().PostAsync(Server + pathAndQuery, null).Result.Content.ReadAsStringAsync().Result;

    private static string StartServer()
    {
        int port = FreePort();
        Start("stubs/server/bin/Debug/net10.0/Server.dll", ["--urls", $"http://127.0.0.1:{port}", "--state", Path.Combine(Work, "server")], $"{port}");
        return $"http://127.0.0.1:{port}";
    }

    private static void Start(string dll, string[] args, string port)
    {
        // The test host can be ended without its exit handlers running: a watcher ends the stand-in with it.
        var info = new ProcessStartInfo("sh") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Work };
        foreach (var a in new[] { "-c", $"dotnet \"$@\" & c=$!; while kill -0 {Environment.ProcessId} 2>/dev/null && kill -0 $c 2>/dev/null; do sleep 1; done; kill $c", "sh" })
            info.ArgumentList.Add(a);
        info.ArgumentList.Add(Path.Combine(Root, dll));
        foreach (var a in args) info.ArgumentList.Add(a);
        var process = Process.Start(info)!;
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (Log) Log.Add(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        Started.Add(process);
        for (int i = 0; i < 300; i++)
        {
            try { using var c = new TcpClient("127.0.0.1", int.Parse(port)); return; }
            catch { Thread.Sleep(100); }
        }
        throw new InvalidOperationException("did not start: " + dll);
    }

    /// <summary>What the started stand-ins printed (e.g. the server's verification codes).</summary>
    public static readonly List<string> Log = new();

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private static void Setenv(string name, string value)
    {
        Environment.SetEnvironmentVariable(name, value);
        setenv(name, value, 1);
    }

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "DorbeTix.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }
}
