using Avalonia;
using System;
using Avalonia.Media;
using System.Threading;

namespace DorbeTix.Desktop;

class Program
{
    /// <summary>
    /// Kept in a static field so the named mutex stays referenced and owned for the whole life of
    /// the process, keeping later copies out.
    /// </summary>
    private static Mutex _mutex;
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        bool createNew;

        // Asks for initial ownership of a named mutex; createNew is false when another process
        // already created it.
        _mutex = new Mutex(true, "汉印管家", out createNew);

        if (!createNew)
        {
            // A second copy exits here without starting any interface.
            return;
        }
        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
    {
        var options = new FontManagerOptions();

        if (OperatingSystem.IsLinux())
        {
            options.DefaultFamilyName = "avares://DorbeTix/Assets/FontsArial,Microsoft YaHei,Segoe UIbd.ttf#Arial,Microsoft YaHei,Segoe UI";
        }
        else if (OperatingSystem.IsMacOS())
        {
            options.DefaultFamilyName = "avares://DorbeTix/Assets/Fonts/PingFang-Regular.ttf#PingFang SC";
        }
        else
        {
            options.DefaultFamilyName = "avares://DorbeTix/Assets/Fonts/PingFang-Regular.ttf#PingFang SC";
        }

        return AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
    }
}
