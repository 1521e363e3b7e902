/*
 * Tests firmware upgrades in three ways: the Cloud_Upgrade page reading a plugged printer and
 * writing the firmware the server offers, the local page sending a chosen file, and direct
 * PrinterHandle transfers over TCP. Printers come from StandIns.StartPrinter, whose extra switches
 * change how they acknowledge or store blocks. Whatever a printer receives lands in a file under
 * StandIns.Work named after its serial, and the tests compare that file with the source. Results
 * are read from the main prompt's message, which Prompt clears before each action, and from the
 * statuses a transfer reports.
 */
using System.Reflection;
using Avalonia.Headless.XUnit;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Models.Enums;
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
        // Runs seconds × 20 steps of 50 ms, so the default waits 30 seconds and 5 gives 100
        // checks. It returns the final result instead of asserting, so a test can expect false.
        for (int i = 0; i < seconds * 20 && !done(); i++) await Task.Delay(50);
        return done();
    }

    /// <summary>Plugs a stand-in printer by USB, presses the Cloud_Upgrade tab's button and returns the page.</summary>
    private static async Task<CloudUpgradeViewModel> ReadPluggedPrinter(string serial, string version, params string[] more)
    {
        var (tcp, _) = StandIns.StartPrinter("DALNERIX N41", serial, version, more);
        StandIns.Winhost("plug", "DALNERIX N41", serial, $"127.0.0.1:{tcp}");
        // Reads StandIns.Server only for the effect of its getter; the value is discarded.
        _ = StandIns.Server;
        // Clears the prompt so the checks after the read see only its new message. The setter
        // needs a prompt to exist already.
        Prompt = "";
        var cloud = Get<CloudUpgradeViewModel>();
        await Get<CloudUpgradeFunctionViewModel>().GetPrinterInfoCommand.ExecuteAsync(null);
        return cloud;
    }

    private static string Prompt
    {
        // Returns empty when no prompt exists, so waits can compare before one appears.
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
            // The expected text is the message formatted with an empty argument. Prompt becomes
            // the failure message if the wait times out.
            Assert.True(await Until(() => Prompt == string.Format(Text("Firmware_Upgrade_Success"), "")), Prompt);
            Assert.Equal(100, cloud.UpdateItem.Progress);
            // The file the printer wrote under its serial must equal the server's firmware byte
            // for byte.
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
            // Checked without a wait, because the read command has already set this message when
            // it returns.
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
            // The first read finds an upgrade, so the page now holds a newer firmware choice.
            var cloud = await ReadPluggedPrinter("FW05", "V1.9");
            Assert.True(await Until(() => cloud.CanUpdated));
            StandIns.Winhost("unplug", "FW05");

            // The second printer is already at the newest version, and its read must clear the
            // earlier choice.
            cloud = await ReadPluggedPrinter("FW06", "V1.10");
            Assert.Equal(Text("Already_Latest_Version"), Prompt);
            await cloud.UpdateFirmwareCommand.ExecuteAsync(null);
            // Five seconds with no FW06.bin means the upgrade wrote nothing.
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
            // The progress stays at the point where the upgrade stopped.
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
        // Byte i is i × 7 truncated to a byte; for example, byte 37 is 259 - 256 = 3. So the file
        // is not one repeated value.
        File.WriteAllBytes(file, Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());
        var (tcp, _) = StandIns.StartPrinter("DALNERIX N41", "FW04", "V1.0", "--update-firmware");
        StandIns.Winhost("plug", "DALNERIX N41", "FW04", $"127.0.0.1:{tcp}");
        try
        {
            Prompt = "";
            var local = Get<LocalUpgradeViewModel>();
            await local.UpdateFirmwareCommand.ExecuteAsync(null);
            // With nothing selected, the upgrade stops at the empty-file tip before it talks to
            // any printer.
            Assert.Equal(Text("File_Content_Empty"), Prompt);

            // As the file picker leaves it, then the printer read that follows the pick.
            (local.SelectFilePath, local.SelectFileName, local.IsSelectFile) = (file, "local firmware.bin", true);
            // GetPrinterInfo is private, so it is called through reflection. The ! operators throw
            // if the method is renamed, and the Task it returns is awaited.
            await (Task)typeof(LocalUpgradeViewModel).GetMethod("GetPrinterInfo", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(local, null)!;
            Assert.Equal("V1.0", local.CurrentVersion);

            await local.UpdateFirmwareCommand.ExecuteAsync(null);
            Assert.True(await Until(() => Prompt == string.Format(Text("Firmware_Upgrade_Success"), "")), Prompt);
            // Blocks get no acks: the image is written when the stand-in has read the ^END.
            var written = Path.Combine(StandIns.Work, "FW04.bin");
            Assert.True(await Until(() => File.Exists(written) && File.ReadAllBytes(written).SequenceEqual(File.ReadAllBytes(file)), 5));
            // StandIns.Log is locked while Assert enumerates it.
            lock (StandIns.Log) Assert.Contains(StandIns.Log, l => l.Contains("^END: update_firmware image of 5000 bytes written"));
        }
        finally
        {
            StandIns.Winhost("unplug", "FW04");
        }
    }

    /// <summary>Sends a made-up file of the given length by one PrinterHandle transfer over TCP to a stand-in printer
    /// started with the given switches; returns the file and the statuses the transfer reported.</summary>
    private static (string File, List<DownloadStatusEnum> Statuses) Transfer(string serial, Action<PrinterHandle, string> run, int length, params string[] more)
    {
        var file = Path.Combine(StandIns.Work, serial + ".src");
        File.WriteAllBytes(file, Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray());
        var (tcp, _) = StandIns.StartPrinter("DALNERIX N41", serial, "V1.0", more);
        var handle = new PrinterHandle();
        var statuses = new List<DownloadStatusEnum>();
        // Collects every status the transfer raises; the last one is the outcome.
        handle.DownloadAction += (status, _) => statuses.Add(status);
        // The printer string gives the transport, the host and the port.
        handle.SetPrinter(PrinterObject.CreatePrinterObject($"TCP,127.0.0.1,{tcp}"));
        // run works synchronously, so the handle is disposed only after the transfer has ended.
        run(handle, file);
        handle.Dispose();
        return (file, statuses);
    }

    /// <summary>
    /// A plain Fact, because PrinterHandle is driven directly with no view model.
    /// </summary>
    [Fact]
    public async Task A_block_upgrade_pads_a_short_last_block_with_zeros()
    {
        // A printer that keeps whole blocks gets zeros after the image, not the first block's bytes again.
        var (file, statuses) = Transfer("FW07", (h, f) => h.PrinterUpdate_Industry(f), 5000, "--update-firmware", "--whole-blocks");
        Assert.Equal(DownloadStatusEnum.Success, statuses.Last());
        var written = Path.Combine(StandIns.Work, "FW07.bin");
        // 5000 bytes of image followed by 8192 - 5000 = 3192 zeros, 8192 bytes in all.
        var padded = File.ReadAllBytes(file).Concat(new byte[8192 - 5000]);
        Assert.True(await Until(() => File.Exists(written) && File.ReadAllBytes(written).SequenceEqual(padded), 5));
    }

    [Fact]
    public void A_packet_never_acknowledged_fails_the_bluetooth_upgrade_and_the_font_download()
    {
        // The stand-in does not answer Bluetooth upgrade packets, and refuses font packets after the first.
        var (_, bluetooth) = Transfer("BT01", (h, f) => h.PrinterUpdate_Bluetooth(f), 3000);
        // The font is written to FN01.font.
        var (_, font) = Transfer("FN01", (h, f) => h.DownloadFont(f), 3000, "--font-file", Path.Combine(StandIns.Work, "FN01.font"), "--stop-ack-after", "1");
        Assert.Equal(DownloadStatusEnum.SlaveResponseFailed, bluetooth.Last());
        Assert.Equal(DownloadStatusEnum.SlaveResponseFailed, font.Last());
    }

    [Fact]
    public void A_font_download_reads_each_ack_whole_when_it_comes_in_two_pieces()
    {
        var font = Path.Combine(StandIns.Work, "FN02.font");
        // With --split-acks 400, each ack arrives in two pieces, and the font file the printer
        // writes must still equal the source.
        var (file, statuses) = Transfer("FN02", (h, f) => h.DownloadFont(f), 3000, "--font-file", font, "--split-acks", "400");
        Assert.Equal(DownloadStatusEnum.Success, statuses.Last());
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(font));
    }
}
