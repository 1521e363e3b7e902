/*
 * Drives the Bluetooth driver dialog through the app's view models, checked against the
 * Windows-host state that StandIns keeps. Each test adds a device with StandIns.Winhost, which
 * returns the COM port it was given. Install then opens the dialog, waits for that device to
 * appear in the list, selects it and starts the install. Installed checks that the host's printer
 * list and the app's printer rows agree. All view models come from the one App.Host container, so
 * the dialog and the lists are shared between calls and tests.
 */
using Avalonia.Headless.XUnit;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Forms;
using DorbeTix.ViewModels.Pages;
using DorbeTix.Views;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Tests;

/// <summary>Bluetooth driver install (Local_Printer → Bluetooth_Install_Driver), on the stand-in radio.</summary>
public class BluetoothTests
{
    /// <summary>
    /// GetRequiredService throws when the type is not registered, and App.Host has to be built
    /// before any test runs.
    /// </summary>
    private static T Get<T>() where T : notnull => App.Host!.Services.GetRequiredService<T>();

    /// <summary>
    /// Polls every 100 ms, up to 300 times, which is about 30 seconds. On a timeout it returns
    /// quietly, so callers assert the condition themselves afterwards.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (int i = 0; i < 300 && !done(); i++) await Task.Delay(100);
    }

    /// <summary>On the Local_Printer tab: opens the dialog from the function bar, waits for the device, selects it, presses Install.</summary>
    private static async Task<BluetoothInstallDriverViewModel> Install(string device)
    {
        // The first caller shows a main window so that the pages exist, and later calls reuse
        // them.
        if (Get<AutoInstallViewModel>().CurrentContent == null)
            new MainWindow { DataContext = Get<MainViewModel>() }.Show();
        await Until(() => Get<AutoInstallViewModel>().CurrentContent != null);
        var dialog = Get<BluetoothInstallDriverViewModel>();
        // Snapshot of the entries already listed. The wait below then needs a newly found entry of
        // that model, not one left from an earlier call; the password test calls Install twice.
        var earlier = dialog.BluetoothDrivers.ToList();
        await Get<LocalPrinterFunctionViewModel>().BluetoothDriverSearchCommand.ExecuteAsync(null);
        // The search command opens the same instance the container serves, which is why the test
        // can drive it directly.
        Assert.Same(dialog, Get<AutoInstallViewModel>().CurrentMessageBox);
        await Until(() => dialog.BluetoothDrivers.Any(d => d.Model == device && !earlier.Contains(d)));
        Assert.False(dialog.IsInputPassword);
        dialog.BluetoothDriverSelected = dialog.BluetoothDrivers.First(d => d.Model == device);
        await dialog.NextStepCommand.ExecuteAsync(null);
        return dialog;
    }

    /// <summary>
    /// The tabs around the port keep a port such as COM1 from matching inside COM10.
    /// </summary>
    private static bool Installed(string com) =>
        StandIns.WinhostState("printers").Contains($"\t{com}\t") &&
        Get<LocalPrinterViewModel>().PrinterManagements.Any(p => p.DriverName == "SP410BT" && p.InstallStatus == InstallStatusEnum.Installed);

    [AvaloniaFact]
    public async Task Install_pairs_the_listed_printer_and_installs_its_driver_on_the_COM_port()
    {
        string com = StandIns.Winhost("bt", "add", "SP410BT-1A01", "00:11:22:3A:1A:01");

        var dialog = await Install("SP410BT-1A01");

        Assert.False(dialog.IsInputPassword);
        // The address is added with colons, and the host state shows it without them.
        Assert.Contains("SP410BT-1A01\t0011223A1A01\t\t" + com + "\tconnected", StandIns.WinhostState("bluetooth"));
        await Until(() => Installed(com));
        Assert.True(Installed(com));
        dialog.CancelCommand.Execute(null);
        Assert.Null(Get<AutoInstallViewModel>().CurrentMessageBox);
    }

    [AvaloniaFact]
    public async Task A_protected_printer_asks_for_the_password_refuses_a_wrong_one_and_installs_with_the_right_one()
    {
        string com = StandIns.Winhost("bt", "add", "SP410BT-2B02", "0011223A2B02", "4321");

        var dialog = await Install("SP410BT-2B02");
        Assert.True(dialog.IsInputPassword);
        // The device was added with 4321 as its fifth argument, so this password is wrong and must
        // leave no printer on its port.
        dialog.InputPasswordContent.Password = "1234";
        await dialog.InputPasswordContent.ConfirmCommand.ExecuteAsync(null);
        Assert.Equal("Driver_Install_Failed".GetLanguage(Get<GlobalVariable>()), Get<MainViewModel>().PromptContent!.Message);
        Assert.DoesNotContain($"\t{com}\t", StandIns.WinhostState("printers"));

        // The device has to be searched and selected again before the right password can be tried.
        dialog = await Install("SP410BT-2B02");
        dialog.InputPasswordContent.Password = "4321";
        await dialog.InputPasswordContent.ConfirmCommand.ExecuteAsync(null);
        await Until(() => Installed(com));
        Assert.True(Installed(com));
    }
}
