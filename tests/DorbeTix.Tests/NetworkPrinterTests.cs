/*
 * Drives the network-printer screens through their view models against printers started by
 * StandIns, checking view-model state and what StandIns.WinhostState records. Each test starts its
 * printers, points the app's LAN search at them with App_searching, runs commands, then reads
 * results through Until and Prompt. Services come from the shared App host, so the same view model
 * instance is returned on every call, as the Assert.Same checks expect.
 */
using Avalonia.Headless.XUnit;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Forms;
using DorbeTix.ViewModels.MessageBox;
using DorbeTix.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Tests;

public class NetworkPrinterTests
{
    private static T Get<T>() where T : notnull => App.Host!.Services.GetRequiredService<T>();

    /// <summary>The app (its catalogue from the server stand-in) with the LAN search pointed at the given printers.
    /// The printers call themselves "(LAN)" models: queue names of their own that the catalogue still matches.</summary>
    private static MainViewModel App_searching(params (int Tcp, int Udp)[] printers)
    {
        var main = Get<MainViewModel>();
        // AutoInstallViewModel is resolved only so that it is built before the search runs; the
        // instance itself is not used here.
        Get<AutoInstallViewModel>();
        // Only the UDP ports become targets, and each printer's TCP port comes back in its search
        // reply, which is why the listed addresses carry Tcp. With no printers the target list is
        // empty.
        GlobalData.AppConfig.PrinterSearchTargets = printers.Select(p => $"127.0.0.1:{p.Udp}").ToArray();
        return main;
    }

    private static async Task Until(Func<bool> done)
    {
        // Polls at most 100 times 50 ms apart, about 5 seconds, and returns quietly on timeout, so
        // the caller's next assertion is what fails.
        for (int i = 0; i < 100 && !done(); i++) await Task.Delay(50);
    }

    private static async Task<string?> Prompt(MainViewModel main)
    {
        await Until(() => main.HasPromptContent);
        // Null when no prompt came within the wait; Confirm still runs, so any overlay is closed
        // before the next step.
        string? message = main.HasPromptContent ? main.PromptContent!.Message : null;
        await Get<PromptViewModel>().ConfirmCommand.ExecuteAsync(null);
        return message;
    }

    private static string Text(string key) => key.GetLanguage(Get<GlobalVariable>());

    [AvaloniaFact]
    public async Task Search_lists_both_printers_and_Install_on_a_row_adds_it_to_the_network_page()
    {
        var n31 = StandIns.StartPrinter("DALNERIX N31 (LAN)", "NETS31");
        var n32 = StandIns.StartPrinter("DALNERIX N32 (LAN)", "NETS32");
        var main = App_searching(n31, n32);
        var page = Get<NetworkPrinterViewModel>();
        var search = Get<UDPSearchPrinterViewModel>();

        await page.AddPrinterCommand.ExecuteAsync(null);
        Assert.Same(search, Get<AutoInstallViewModel>().CurrentMessageBox);
        // Waiting for the search to start before waiting for it to stop keeps the second wait from
        // passing before the search has begun.
        await Until(() => search.IsSearching);
        await Until(() => !search.IsSearching);

        Assert.True(search.HasSearchResult);
        // Order() makes the check independent of which printer answers first.
        Assert.Equal(["DALNERIX N31 (LAN) 127.0.0.1:" + n31.Tcp, "DALNERIX N32 (LAN) 127.0.0.1:" + n32.Tcp],
            search.ETHDrivers.Select(d => $"{d.Model} {d.IP}:{d.Port}").Order());
        var row = search.ETHDrivers.First(d => d.Model == "DALNERIX N31 (LAN)");
        await search.DownloadInstallCommand.ExecuteAsync(row);

        Assert.Equal(InstallStatusEnum.Installed, row.InstallStatus);
        // The port row is tab-separated: port name, host, TCP port.
        Assert.Contains($"DALNERIX N31 (LAN) TCP/IP Port\t127.0.0.1\t{n31.Tcp}", StandIns.WinhostState("ports"));
        Assert.Contains(page.PrinterManagements, p => p.Model == "DALNERIX N31 (LAN)" && p.IP == "127.0.0.1");
        Assert.Equal(Text("Add_Success"), await Prompt(main));
        await search.CancelCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task Hand_add_by_IP_and_port_installs_it_and_its_row_prints_a_test_page_and_uninstalls()
    {
        var n32 = StandIns.StartPrinter("DALNERIX N32 (LAN)", "NETH32");
        var main = App_searching(n32);
        var page = Get<NetworkPrinterViewModel>();
        var hand = Get<HandAddPrinterViewModel>();
        await Get<UDPSearchPrinterViewModel>().HandAddPrinterCommand.ExecuteAsync(null);

        hand.IpAddress = "127.0.0.1";
        hand.Port = n32.Tcp.ToString();
        await hand.ConfirmCommand.ExecuteAsync(null);

        Assert.Equal(Text("Add_Success"), await Prompt(main));
        // A printer row holds three tab-separated fields, here the model name twice and then the
        // port name made at install.
        Assert.Contains("DALNERIX N32 (LAN)\tDALNERIX N32 (LAN)\tDALNERIX N32 (LAN) TCP/IP Port", StandIns.WinhostState("printers"));
        Assert.Contains(page.PrinterManagements, p => p.Model == "DALNERIX N32 (LAN)" && p.IP == "127.0.0.1");

        await page.PrintTestPageCommand.ExecuteAsync("DALNERIX N32 (LAN)");
        // The job appears later, so this waits for a row starting with the printer name and a tab;
        // the tab keeps a longer name with the same start from matching.
        await Until(() => StandIns.WinhostState("jobs").Contains("DALNERIX N32 (LAN)\t"));
        Assert.Contains("Test Page", StandIns.WinhostState("jobs"));

        await page.UnloadDriverCommand.ExecuteAsync("DALNERIX N32 (LAN)");
        Assert.Equal(Text("Uninstall_Success"), await Prompt(main));
        Assert.DoesNotContain("DALNERIX N32 (LAN)\t", StandIns.WinhostState("printers"));
        // The page list refreshes after the uninstall, so the list check waits first.
        await Until(() => page.PrinterManagements.All(p => p.Model != "DALNERIX N32 (LAN)"));
        Assert.DoesNotContain(page.PrinterManagements, p => p.Model == "DALNERIX N32 (LAN)");
        await hand.CancelCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task Hand_add_with_a_bad_address_no_answer_or_an_unknown_model_says_Printer_Not_Found()
    {
        var unknown = StandIns.StartPrinter("ACME Z9", "NETZ9");
        var main = App_searching();
        var hand = Get<HandAddPrinterViewModel>();

        // Four failing inputs: empty address and port, a non-numeric port, a free port with
        // nothing listening, and a printer that answers but whose model the catalogue doesn't
        // know. Each must end in the same prompt.
        foreach (var (ip, port) in new[] { ("", ""), ("127.0.0.1", "port"), ("127.0.0.1", StandIns.FreePort().ToString()), ("127.0.0.1", unknown.Tcp.ToString()) })
        {
            hand.IpAddress = ip;
            hand.Port = port;
            await hand.ConfirmCommand.ExecuteAsync(null);
            Assert.Equal(Text("Printer_Not_Found"), await Prompt(main));
        }
        // The unknown model must not have been installed along the way.
        Assert.DoesNotContain("ACME Z9", StandIns.WinhostState("printers"));
    }

    [AvaloniaFact]
    public async Task LAN_settings_go_to_the_printer_by_setkey_and_a_refused_value_fails()
    {
        var printer = StandIns.StartPrinter("DALNERIX N31 (LAN)", "NETL31");
        var main = App_searching(printer);
        var lan = Get<LANNetworkConfigurationViewModel>();

        await Get<NetworkPrinterFunctionViewModel>().LANConfigCommand.ExecuteAsync(null);
        await Until(() => lan.IsSearching);
        await Until(() => !lan.IsSearching);
        lan.ETHDevicesSelected = Assert.Single(lan.ETHDevices);
        lan.NextStepCommand.Execute(lan.ETHDevicesSelected);
        Assert.True(lan.IsConfiguring);
        // Moving to the next step fills the form from the device's reply.
        Assert.Equal(("127.0.0.1", "255.255.255.0", printer.Tcp.ToString()), (lan.IpAddress, lan.SubnetMask, lan.Port));

        // Three octets only, so the submit is refused and the printer keeps reporting its loopback
        // address.
        lan.IpAddress = "192.168.7";
        await lan.ConfirmCommand.ExecuteAsync(null);
        Assert.Equal(Text("Submit_Fail"), await Prompt(main));
        // Search asks the printer directly and returns one key-value map per reply.
        Assert.Equal("127.0.0.1", UDPPrinterSearchService.Search().Single()["IP"]);

        (lan.IpAddress, lan.SubnetMask, lan.Gateway, lan.Port) = ("192.168.7.50", "255.255.0.0", "192.168.7.1", "9101");
        await lan.ConfirmCommand.ExecuteAsync(null);
        Assert.Equal(Text("Submit_Success"), await Prompt(main));
        var reported = UDPPrinterSearchService.Search().Single();
        // The search targets are unchanged, so the printer still answers on its loopback UDP port
        // and the same search reads the new values back.
        Assert.Equal(("192.168.7.50", "255.255.0.0", "192.168.7.1", "9101"), (reported["IP"], reported["MASK"], reported["GATEWAY"], reported["PORT"]));
    }
}
