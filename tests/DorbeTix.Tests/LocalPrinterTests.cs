/*
 * Drives the Local_Printer tab through its view models. Plugging printers into the host state
 * makes the app install their drivers. The tests then check the list rows, search, manual install,
 * upgrades, uninstalls, the print queue and the More actions. ShownList shows a main window and
 * returns the shared printer list, and Row finds a row by driver name. Installed reads the host's
 * printer list directly, while Uninstalled and Plug prepare a model before a test. Tests that
 * expect an install first remove the model's driver, and each restores any tab, language or
 * plugged printer in finally.
 */
using System.Diagnostics;
using Avalonia.Headless.XUnit;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.Lib.Win;
using DorbeTix.Model;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Forms;
using DorbeTix.ViewModels.MessageBox;
using DorbeTix.ViewModels.Pages;
using DorbeTix.Views;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Tests;

/// <summary>
/// Runs alone: other classes install printers of the same catalogue models (e.g. "DALNERIX N31 (LAN)", Bluetooth
/// "SP410BT"), which the app counts as that model's driver, so a plug would then install nothing.
/// </summary>
[CollectionDefinition(nameof(LocalPrinterTests), DisableParallelization = true)]
public class LocalPrinterCollection { }

/// <summary>
/// The Local_Printer tab through its view models, with USB printers plugged into the Windows-host stand-in and the
/// driver packages of the server stand-in's catalogue. Each test uses its own catalogue model and serials.
/// </summary>
[Collection(nameof(LocalPrinterTests))]
public class LocalPrinterTests
{
    private static T Get<T>() where T : notnull => App.Host!.Services.GetRequiredService<T>();

    private static async Task<bool> Until(Func<bool> condition)
    {
        // Waits 600 × 100 ms, up to 60 seconds, and returns the result for the caller to assert.
        for (int i = 0; i < 600 && !condition(); i++) await Task.Delay(100);
        return condition();
    }

    /// <summary>The main window showing the Local_Printer tab, as the app starts.</summary>
    private static async Task<LocalPrinterViewModel> ShownList()
    {
        var main = Get<MainViewModel>();
        // A new window on every call, while the container's view models stay the same, so state
        // carries across tests.
        new MainWindow { DataContext = main }.Show();
        Assert.True(await Until(() => Get<AutoInstallViewModel>().CurrentContent != null));
        return Get<LocalPrinterViewModel>();
    }

    /// <summary>
    /// Returns null when no row has that driver name, which the property patterns below treat as a
    /// failed match.
    /// </summary>
    private static PrinterManagementSingleViewModel? Row(LocalPrinterViewModel list, string name) =>
        list.PrinterManagements.FirstOrDefault(r => r.DriverName == name);

    /// <summary>
    /// Each host line starts with the printer name and a tab. A name that is only the start of a
    /// longer printer name, such as the Bluetooth queue's, does not count.
    /// </summary>
    private static bool Installed(string name) => StandIns.WinhostState("printers").Split('\n').Any(l => l.StartsWith(name + "\t"));

    /// <summary>Uninstalls every printer the app matches to model, whatever its name (as other classes leave them).</summary>
    private static void Uninstalled(string model)
    {
        // Matches by the reduced model rather than the name, so a printer of the model installed
        // under another name is removed too.
        foreach (var p in LocalPrinter.GetLocalPrinters().Where(p => PublicHelper.DriverMatch(p.DriverName) == PublicHelper.ModelMatch(model)))
            Uninstall.UnInstallDriver(p.DriverName);
    }

    /// <summary>
    /// The plug arguments come first, followed by any extra port arguments spread by the collection
    /// expression. The host returns the port name.
    /// </summary>
    private static string Plug(string model, string serial, params string[] port) => StandIns.Winhost(["plug", model, serial, "127.0.0.1:9", .. port]);

    [Fact]
    public void Driver_and_model_names_reduce_to_the_same_model()
    {
        // Pins the exact outputs of both reducers. The Bluetooth driver's suffixed name must meet
        // the bare model, and two neighbouring models must stay apart.
        Assert.Equal("N412", PublicHelper.DriverMatch("DALNERIX N41 (203dpi)"));
        Assert.Equal("N41", PublicHelper.ModelMatch("DALNERIX N41 (USB)"));
        Assert.Equal(PublicHelper.ModelMatch("SP410BT"), PublicHelper.DriverMatch("DALNERIX SP410BT-BTPrint"));
        Assert.NotEqual(PublicHelper.ModelMatch("DALNERIX N31"), PublicHelper.DriverMatch("DALNERIX N32"));
    }

    [AvaloniaFact]
    public async Task Plugging_installs_the_driver_one_click_reinstalls_it_and_unplugging_disconnects()
    {
        var list = await ShownList();
        // The driver is removed first so the plug has an install to do.
        Uninstalled("DALNERIX N31");
        Plug("DALNERIX N31", "LPT-N31");
        try
        {
            // The row shows the printer installed, connected and carrying the plugged serial.
            Assert.True(await Until(() => Row(list, "DALNERIX N31") is { InstallStatus: InstallStatusEnum.Installed, ConnectStatusEnum: ConnectStatusEnum.Connected, SN: "LPT-N31" }));

            // The driver goes (removed outside the app): the plugged printer comes first, not installed.
            Uninstall.UnInstallDriver("DALNERIX N31");
            // InitBinding reloads the list after a change the app did not make itself.
            list.InitBinding();
            // Ranks rows in the order the list keeps: connected but not installed first, then
            // connected and installed, then disconnected installed rows, and everything else last.
            int Rank(PrinterManagementSingleViewModel r) => (r.ConnectStatusEnum, r.InstallStatus) switch
            {
                (ConnectStatusEnum.Connected, InstallStatusEnum.NotInstalled) => 1,
                (ConnectStatusEnum.Connected, InstallStatusEnum.Installed) => 2,
                (ConnectStatusEnum.Disconnected, InstallStatusEnum.Installed) => 3,
                _ => 4,
            };
            // Holds when the ranks read from the list are already ascending; for example 1, 2, 2,
            // 4 passes but 2, 1 does not.
            bool Sorted() => list.PrinterManagements.Select(Rank).SequenceEqual(list.PrinterManagements.Select(Rank).Order());
            Assert.True(await Until(() => Row(list, "DALNERIX N31") is { InstallStatus: InstallStatusEnum.NotInstalled, ConnectStatusEnum: ConnectStatusEnum.Connected } && Sorted()));

            // One click must bring back the plugged printer's driver.
            await Get<LocalPrinterFunctionViewModel>().OneClickInstallCommand.ExecuteAsync(null);
            Assert.True(await Until(() => Row(list, "DALNERIX N31") is { InstallStatus: InstallStatusEnum.Installed, ConnectStatusEnum: ConnectStatusEnum.Connected }));
        }
        finally
        {
            StandIns.Winhost("unplug", "LPT-N31");
        }
        // Reached only when the try body passed. After unplugging, the row stays listed but shows
        // as disconnected.
        Assert.True(await Until(() => Row(list, "DALNERIX N31") is { ConnectStatusEnum: ConnectStatusEnum.Disconnected }));
    }

    [AvaloniaFact]
    public async Task Searching_a_model_installs_its_driver_and_uninstalling_it_says_whether_it_went()
    {
        var list = await ShownList();
        Uninstall.UnInstallDriver("DALNERIX D45");
        list.InitBinding();
        // Waits until the refreshed list has lost the row, so the search below starts from not
        // installed.
        Assert.True(await Until(() => Row(list, "DALNERIX D45") == null));

        // The lowercase query still finds exactly one catalogue model.
        await list.SearchCommand.ExecuteAsync("d45");
        var found = Assert.Single(list.FindResult);
        Assert.Equal(("DALNERIX D45", InstallStatusEnum.NotInstalled), (found.Model, found.InstallStatus));

        // The found entry itself turns Installed, and the list gains a matching row.
        await list.DownloadInstallCommand.ExecuteAsync(found);
        Assert.True(await Until(() => found.InstallStatus == InstallStatusEnum.Installed));
        Assert.True(Installed("DALNERIX D45"));
        Assert.True(await Until(() => Row(list, "DALNERIX D45") is { InstallStatus: InstallStatusEnum.Installed }));

        // Its exe package is uninstalled by running its installer, which here installs it again: the driver stays.
        await list.UnloadDriverCommand.ExecuteAsync(Row(list, "DALNERIX D45"));
        Assert.True(Installed("DALNERIX D45"));
        Assert.Equal("Driver_Uninstall_Failed".GetLanguage(Get<GlobalVariable>()), Get<PromptViewModel>().Message);
    }

    [AvaloniaFact]
    public async Task In_a_language_the_catalogue_has_no_texts_for_search_and_manual_install_take_the_Chinese_package()
    {
        var list = await ShownList();
        var global = Get<GlobalVariable>();
        var language = global.LanguageTypeDefault;
        var autoInstall = Get<AutoInstallViewModel>();
        // The original language is restored in finally.
        global.LanguageTypeDefault = new LanguageType { Name = "ja-JP" };
        try
        {
            Uninstall.UnInstallDriver("DALNERIX D45");
            await list.SearchCommand.ExecuteAsync("d45");
            var found = Assert.Single(list.FindResult);
            await list.DownloadInstallCommand.ExecuteAsync(found);
            Assert.True(await Until(() => found.InstallStatus == InstallStatusEnum.Installed));
            Assert.True(Installed("DALNERIX D45"));

            Uninstall.UnInstallDriver("DALNERIX D45");
            // The fourth tab is the manual install page, as the type check on the next line
            // confirms.
            autoInstall.SelectTabCommand.Execute(autoInstall.TabItems[3]);
            var manual = Assert.IsType<ManualInstallViewModel>(autoInstall.CurrentContent);
            await manual.DownloadInstallCommand.ExecuteAsync(manual.FindResult.Single(r => r.Model == "DALNERIX D45"));
            Assert.True(Installed("DALNERIX D45"));
        }
        finally
        {
            global.LanguageTypeDefault = language;
            // Switches back to the first tab so later tests find the list showing.
            autoInstall.SelectTabCommand.Execute(autoInstall.TabItems[0]);
        }
    }

    [AvaloniaFact]
    public async Task Upgrading_a_driver_whose_catalogue_entry_has_no_package_URL_fails_instead_of_ending_the_app()
    {
        var list = await ShownList();
        // A hand-built row that is not in the list and has an empty package URL.
        var row = new PrinterManagementSingleViewModel { Model = "DALNERIX D45", DriverName = "DALNERIX D45", Url = "", InstallStatus = InstallStatusEnum.Installed };
        // Execute does not wait. The row turning NotInstalled shows that the upgrade failed and
        // the test process carried on.
        list.DownloadUpdateCommand.Execute(row);
        Assert.True(await Until(() => row.InstallStatus == InstallStatusEnum.NotInstalled));
    }

    [AvaloniaFact]
    public async Task Upgrade_reinstalls_and_uninstall_asks_first_for_the_Bluetooth_model()
    {
        var list = await ShownList();
        var prompt = Get<PromptViewModel>();
        var confirm = "Uninstall_Bluetooth_And_Normal_Driver_Confirm".GetLanguage(Get<GlobalVariable>());
        Uninstalled("DALNERIX SP410BT");
        string port = Plug("DALNERIX SP410BT", "LPT-SP410");
        try
        {
            Assert.True(await Until(() => Row(list, "DALNERIX SP410BT") is { InstallStatus: InstallStatusEnum.Installed, ConnectStatusEnum: ConnectStatusEnum.Connected }));
            // An older driver, then More → Driver_Upgrade.
            var setup = new ProcessStartInfo("DriverSetup.exe", $"INSTALL USB \"DALNERIX SP410BT\" \"DALNERIX SP410BT\" {port}");
            // The environment variable makes DriverSetup.exe record 1.0.0 as the version, so there
            // is an older driver to upgrade.
            setup.Environment["DRIVER_VERSION"] = "1.0.0";
            Process.Start(setup)!.WaitForExit();
            // Its Bluetooth queue (a COM port, no USB) stays listed beside it.
            Process.Start("DriverSetup.exe", "INSTALL USB \"DALNERIX SP410BT-BTPrint\" \"DALNERIX SP410BT-BTPrint\" COM5").WaitForExit();
            list.DownloadUpdateCommand.Execute(Row(list, "DALNERIX SP410BT"));
            // After the upgrade, the host line shows the printer on the same port at version
            // 2.0.1.
            Assert.True(await Until(() => StandIns.WinhostState("printers").Contains($"DALNERIX SP410BT\tDALNERIX SP410BT\t{port}\t2.0.1")));
            Assert.True(await Until(() => Row(list, "DALNERIX SP410BT") is { InstallStatus: InstallStatusEnum.Installed, ConnectStatusEnum: ConnectStatusEnum.Connected }
                                          && Row(list, "DALNERIX SP410BT-BTPrint") != null));

            // Closing the confirmation keeps the driver; confirming removes it.
            var uninstall = list.UnloadDriverCommand.ExecuteAsync(Row(list, "DALNERIX SP410BT"));
            Assert.True(await Until(() => Get<MainViewModel>().HasPromptContent && prompt.Message == confirm));
            await prompt.CancelCommand.ExecuteAsync(null);
            // The command finishes only after the prompt has been answered.
            await uninstall;
            Assert.True(Installed("DALNERIX SP410BT"));

            uninstall = list.UnloadDriverCommand.ExecuteAsync(Row(list, "DALNERIX SP410BT"));
            Assert.True(await Until(() => Get<MainViewModel>().HasPromptContent && prompt.Message == confirm));
            await prompt.ConfirmCommand.ExecuteAsync(null);
            await uninstall;
            Assert.False(Installed("DALNERIX SP410BT"));
            // The shared prompt now carries the success message.
            Assert.Equal("Uninstall_Success".GetLanguage(Get<GlobalVariable>()), prompt.Message);
            Assert.True(await Until(() => Row(list, "DALNERIX SP410BT") is { InstallStatus: InstallStatusEnum.NotInstalled }));
        }
        finally
        {
            StandIns.Winhost("unplug", "LPT-SP410");
            // The Bluetooth queue is removed too, because the unplug does not touch it.
            Uninstall.UnInstallDriver("DALNERIX SP410BT-BTPrint");
        }
    }

    [AvaloniaFact]
    public async Task Settings_test_page_and_the_print_queue_pause_resume_and_cancel()
    {
        var list = await ShownList();
        Uninstalled("DALNERIX N32");
        Plug("DALNERIX N32", "LPT-N32");
        try
        {
            Assert.True(await Until(() => Row(list, "DALNERIX N32") is { InstallStatus: InstallStatusEnum.Installed, ConnectStatusEnum: ConnectStatusEnum.Connected }));
            var row = Row(list, "DALNERIX N32")!;

            list.SettingPrinterCommand.Execute(row);
            // The properties dialog shows up in the host's dialog record under the printer name.
            Assert.True(await Until(() => StandIns.WinhostState("dialogs").Contains("properties\tDALNERIX N32")));

            // This command takes the driver name, not the row.
            await list.PrintTestPageCommand.ExecuteAsync(row.DriverName);
            Assert.True(await Until(() => StandIns.WinhostState("jobs").Contains("DALNERIX N32\t") && StandIns.WinhostState("jobs").Contains("\tTest Page\t")));

            await list.ShowPrintTaskCommand.ExecuteAsync(row);
            var jobs = Assert.IsType<PrintJobListViewModel>(Get<AutoInstallViewModel>().CurrentMessageBox);
            var testPage = jobs.PrintTaskList.First(t => t.DocumentName == "Test Page");
            // The test page is waiting in the queue, and the count matches the listed jobs.
            Assert.Equal((PrintTaskStatusEnum.Waiting, jobs.PrintTaskList.Count), (testPage.StatusMessage, jobs.PrintJobCount));

            // IsPauseTask reads false while the queue is paused and true again after resuming.
            jobs.PrintTaskPauseOrResumeCommand.Execute(null);
            Assert.False(jobs.IsPauseTask);
            Assert.Contains("DALNERIX N32", StandIns.WinhostState("paused"));
            jobs.PrintTaskPauseOrResumeCommand.Execute(null);
            Assert.True(jobs.IsPauseTask);
            Assert.DoesNotContain("DALNERIX N32", StandIns.WinhostState("paused"));

            // Cancelling removes the job from both the list and the host queue.
            jobs.PrintTaskCancelCommand.Execute(testPage);
            Assert.DoesNotContain(jobs.PrintTaskList, t => t.JobId == testPage.JobId);
            Assert.DoesNotContain($"\t{testPage.JobId}\tTest Page", StandIns.WinhostState("jobs"));

            await jobs.CancelCommand.ExecuteAsync(null);
            Assert.Null(Get<AutoInstallViewModel>().CurrentMessageBox);
        }
        finally
        {
            StandIns.Winhost("unplug", "LPT-N32");
        }
    }

    [AvaloniaFact]
    public async Task More_opens_the_model_pages_or_says_there_are_none_and_jumps_to_the_firmware_page()
    {
        var list = await ShownList();
        var main = Get<MainViewModel>();
        var prompt = Get<PromptViewModel>();

        // For this catalogue model, the More action shows No_Info.
        list.ShowProductDetailsCommand.Execute(new PrinterManagementSingleViewModel { Model = "DALNERIX N41", Description = "DALNERIX N41 driver" });
        Assert.Equal("No_Info".GetLanguage(Get<GlobalVariable>()), prompt.Message);

        // A model outside the catalogue, whose detail and video pages open as addresses recorded
        // in the host's url record.
        var row = new PrinterManagementSingleViewModel { Model = "Q7", Description = "Q7 receipt printer driver" };
        list.ShowProductDetailsCommand.Execute(row);
        list.ShowVideoTutorialsCommand.Execute(row);
        Assert.True(await Until(() => StandIns.WinhostState("urls").Contains("https://printer-vendor.example/downloads/Q7\n")
                                      && StandIns.WinhostState("urls").Contains("https://printer-vendor.example/modelVideo/Q7\n")));

        // The firmware action switches the main window to the firmware page, and the first top tab
        // is selected again afterwards.
        await list.UpdateFirmwareCommand.ExecuteAsync(row);
        Assert.IsType<FirmwareUpgradeViewModel>(main.CurrentContent);
        main.SelectTabCommand.Execute(main.TopTabItems![0]);
    }

    [AvaloniaFact]
    public async Task The_manual_install_tab_lists_drivers_by_state_and_installs_one()
    {
        await ShownList();
        Uninstall.UnInstallDriver("DALNERIX N41");
        var autoInstall = Get<AutoInstallViewModel>();
        var tab = autoInstall.TabItems[3];
        autoInstall.SelectTabCommand.Execute(tab);
        var manual = Assert.IsType<ManualInstallViewModel>(autoInstall.CurrentContent);
        // The model appears in the manual tab's model list.
        Assert.Contains("DALNERIX N41", manual.CmbModelList);

        var n41 = manual.FindResult.Single(r => r.Model == "DALNERIX N41");
        // Before the install, the model is only in FindResult; afterwards it moves to
        // InstalledResult.
        Assert.DoesNotContain(manual.InstalledResult, r => r.DriverName == "DALNERIX N41");
        await manual.DownloadInstallCommand.ExecuteAsync(n41);
        Assert.True(Installed("DALNERIX N41"));
        Assert.Contains(manual.InstalledResult, r => r.DriverName == "DALNERIX N41");
        Assert.DoesNotContain(manual.FindResult, r => r.Model == "DALNERIX N41");
        // Switches back to the first tab for later tests.
        autoInstall.SelectTabCommand.Execute(autoInstall.TabItems[0]);
    }
}
