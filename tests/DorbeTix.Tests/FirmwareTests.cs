using System.Reflection;
using Avalonia.Headless.XUnit;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Tests;

public class FirmwareTests
{
    private static T Get<T>() where T : notnull => App.Host!.Services.GetRequiredService<T>();

    private static string Text(string key) => key.GetLanguage(Get<GlobalVariable>());

    private static async Task<bool> Until(Func<bool> done, int seconds = 30)
    {
        for (int i = 0; i < seconds * 20 && !done(); i++) await Task.Delay(50);
        return done();
    }

    /// <summary>Plugs a stand-in printer by USB, presses the Cloud_Upgrade tab's button and returns the page.</summary>
    private static async Task<CloudUpgradeViewModel> ReadPluggedPrinter(string serial, string version, params string[] more)
    {
        var (tcp, _) = StandIns.StartPrinter("DALNERIX N41", serial, version, more);
        StandIns.Winhost("plug", "DALNERIX N41", serial, $"127.0.0.1:{tcp}");
        _ = StandIns.Server;
        Prompt = "";
        var cloud = Get<CloudUpgradeViewModel>();
        await Get<CloudUpgradeFunctionViewModel>().GetPrinterInfoCommand.ExecuteAsync(null);
        return cloud;
    }

    private static string Prompt
    {
        get => Get<MainViewModel>().PromptContent?.Message ?? "";
        set => Get<MainViewModel>().PromptContent!.Message = value;
    }

    [AvaloniaFact]
    public async Task Cloud_upgrade_writes_the_served_firmware_newer_by_number_not_by_text()
    {
        try
        {
            // "V1.10" sorts before "V1.9" as text; the server's V1.10 is still the newer one.
            var cloud = await ReadPluggedPrinter("FW01", "V1.9");
            Assert.True(await Until(() => cloud.CanUpdated));
            Assert.Equal(("V1.9", "V1.10", "N41_V1.10.bin"), (cloud.CurrenVersion, cloud.OnlineVersion, cloud.SelectFileName));

            await cloud.UpdateFirmwareCommand.ExecuteAsync(null);
            Assert.True(await Until(() => Prompt == string.Format(Text("Firmware_Upgrade_Success"), "")), Prompt);
            Assert.Equal(100, cloud.UpdateItem.Progress);
            Assert.Equal(File.ReadAllBytes(Path.Combine(StandIns.Root, "stubs/server/data/firmware/N41_V1.10.bin")), File.ReadAllBytes(Path.Combine(StandIns.Work, "FW01.bin")));
        }
        finally
        {
            StandIns.Winhost("unplug", "FW01");
        }
    }

    [AvaloniaFact]
    public async Task Cloud_upgrade_at_the_newest_version_offers_nothing()
    {
        try
        {
            var cloud = await ReadPluggedPrinter("FW02", "V1.10");
            Assert.Equal(Text("Already_Latest_Version"), Prompt);
            Assert.Equal("V1.10", cloud.OnlineVersion);
            Assert.False(cloud.CanUpdated);
        }
        finally
        {
            StandIns.Winhost("unplug", "FW02");
        }
    }

    [AvaloniaFact]
    public async Task Upgrade_after_a_new_check_finding_nothing_writes_no_earlier_firmware()
    {
        try
        {
            var cloud = await ReadPluggedPrinter("FW05", "V1.9");
            Assert.True(await Until(() => cloud.CanUpdated));
            StandIns.Winhost("unplug", "FW05");

            cloud = await ReadPluggedPrinter("FW06", "V1.10");
            Assert.Equal(Text("Already_Latest_Version"), Prompt);
            await cloud.UpdateFirmwareCommand.ExecuteAsync(null);
            Assert.False(await Until(() => File.Exists(Path.Combine(StandIns.Work, "FW06.bin")), 5));
        }
        finally
        {
            StandIns.Winhost("unplug", "FW05");
            StandIns.Winhost("unplug", "FW06");
        }
    }

    [AvaloniaFact]
    public async Task A_printer_that_stops_acking_fails_the_upgrade()
    {
        try
        {
            var cloud = await ReadPluggedPrinter("FW03", "V1.0", "--stop-ack-after", "1");
            Assert.True(await Until(() => cloud.CanUpdated));
            await cloud.UpdateFirmwareCommand.ExecuteAsync(null);
            Assert.True(await Until(() => Prompt == Text("Device_Response_Failed")), Prompt);
            Assert.Equal(35, cloud.UpdateItem.Progress);
        }
        finally
        {
            StandIns.Winhost("unplug", "FW03");
        }
    }

    [AvaloniaFact]
    public async Task Local_upgrade_sends_the_chosen_file_by_the_method_the_printer_answers()
    {
        var file = Path.Combine(StandIns.Work, "local firmware.bin");
        File.WriteAllBytes(file, Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());
        var (tcp, _) = StandIns.StartPrinter("DALNERIX N41", "FW04", "V1.0", "--update-firmware");
        StandIns.Winhost("plug", "DALNERIX N41", "FW04", $"127.0.0.1:{tcp}");
        try
        {
            Prompt = "";
            var local = Get<LocalUpgradeViewModel>();
            await local.UpdateFirmwareCommand.ExecuteAsync(null);
            Assert.Equal(Text("File_Content_Empty"), Prompt);

            // As the file picker leaves it, then the printer read that follows the pick.
            (local.SelectFilePath, local.SelectFileName, local.IsSelectFile) = (file, "local firmware.bin", true);
            await (Task)typeof(LocalUpgradeViewModel).GetMethod("GetPrinterInfo", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(local, null)!;
            Assert.Equal("V1.0", local.CurrentVersion);

            await local.UpdateFirmwareCommand.ExecuteAsync(null);
            Assert.True(await Until(() => Prompt == string.Format(Text("Firmware_Upgrade_Success"), "")), Prompt);
            // Blocks get no acks: the image is written when the stand-in has read the ^END.
            var written = Path.Combine(StandIns.Work, "FW04.bin");
            Assert.True(await Until(() => File.Exists(written) && File.ReadAllBytes(written).SequenceEqual(File.ReadAllBytes(file)), 5));
            lock (StandIns.Log) Assert.Contains(StandIns.Log, l => l.Contains("^END: update_firmware image of 5000 bytes written"));
        }
        finally
        {
            StandIns.Winhost("unplug", "FW04");
        }
    }
}
