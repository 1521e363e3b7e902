/*
 * Runs the print diagnosis page over printers created through StandIns and the DriverSetup.exe
 * tool, checking which of its four steps pass, fail or stay waiting. PluggedAndInstalled starts a
 * printer on a TCP port, plugs it into the host state and installs its driver on the port that the
 * plug returns. Picked refreshes the shared page and selects the printer, and Remove undoes both
 * steps. Each test removes its printers in finally, so later tests start without them.
 */
using System.Diagnostics;
using Avalonia.Headless.XUnit;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Tests;

public class DiagnosisTests
{
    /// <summary>A plugged stand-in printer of the model, with its driver installed on its USB port; the page shows it picked.</summary>
    private static async Task<GeneralPrintDiagnosisViewModel> PluggedAndInstalled(string model, string serial)
    {
        // The second value from StandIns.StartPrinter is not needed here.
        var (tcp, _) = StandIns.StartPrinter(model, serial);
        string port = StandIns.Winhost("plug", model, serial, $"127.0.0.1:{tcp}");
        // WaitForExit makes the install finish before the page reads the printers.
        Process.Start("DriverSetup.exe", $"INSTALL USB \"{model}\" \"{model}\" {port}").WaitForExit();
        return await Picked(model);
    }

    /// <summary>The page shown again, with the printer of that name picked once it is listed.</summary>
    private static async Task<GeneralPrintDiagnosisViewModel> Picked(string model)
    {
        var page = App.Host!.Services.GetRequiredService<GeneralPrintDiagnosisViewModel>();
        // The page is shared, and InitBinding reloads its printer list.
        page.InitBinding();
        // Waits up to 100 × 50 ms, 5 seconds. Single below throws if the printer never shows up or
        // shows up twice.
        for (int i = 0; i < 100 && page.Printers.All(p => p.Model != model); i++) await Task.Delay(50);
        page.SelectedPrinter = page.Printers.Single(p => p.Model == model);
        return page;
    }

    private static void Remove(string model, string serial)
    {
        StandIns.Winhost("unplug", serial);
        Process.Start("DriverSetup.exe", $"UNINSTALL \"{model}\"").WaitForExit();
    }

    [AvaloniaFact]
    public async Task A_plugged_printer_with_its_driver_passes_every_step_until_a_job_sticks_in_its_queue()
    {
        try
        {
            var page = await PluggedAndInstalled("DALNERIX DG1", "DG01");
            await page.StartDiagnosisCommand.ExecuteAsync(null);
            Assert.All(page.Steps, s => Assert.Equal(DiagnosisStepStateEnum.Passed, s.State));
            // The third step reports the printer's name.
            Assert.Equal("DALNERIX DG1", page.Steps[2].Message);

            // A job left in the queue makes only the last step fail, and that step's message names
            // the document.
            StandIns.Winhost("job", "add", "DALNERIX DG1", "stuck.txt");
            await page.StartDiagnosisCommand.ExecuteAsync(null);
            Assert.Equal([DiagnosisStepStateEnum.Passed, DiagnosisStepStateEnum.Passed, DiagnosisStepStateEnum.Passed, DiagnosisStepStateEnum.Failed], page.Steps.Select(s => s.State));
            Assert.Contains("stuck.txt", page.Steps[3].Message);
        }
        finally
        {
            Remove("DALNERIX DG1", "DG01");
        }
    }

    [AvaloniaFact]
    public async Task An_unplugged_printer_fails_the_connection_and_the_later_steps_do_not_run()
    {
        try
        {
            var page = await PluggedAndInstalled("DALNERIX DG2", "DG02");
            // Unplugged after the page has picked it, so the first step finds no USB connection.
            StandIns.Winhost("unplug", "DG02");
            await page.StartDiagnosisCommand.ExecuteAsync(null);
            // A failed first step stops the run, and the other three steps keep their Wait state.
            Assert.Equal([DiagnosisStepStateEnum.Failed, DiagnosisStepStateEnum.Wait, DiagnosisStepStateEnum.Wait, DiagnosisStepStateEnum.Wait], page.Steps.Select(s => s.State));
            Assert.Equal(Helpers.Localizer.Localizer.Instance["Not_Connected_USB"], page.Steps[0].Message);

            // A network printer whose address refuses the connection on 9100.
            Process.Start("DriverSetup.exe", "INSTALL NET \"DALNERIX DG2\" \"DG2 LAN\" \"DG2 LAN TCP/IP Port\" 127.0.0.1 9100").WaitForExit();
            // Picked by "DG2 LAN", the second name given to the install, which the page lists as
            // the printer's model.
            page = await Picked("DG2 LAN");
            await page.StartDiagnosisCommand.ExecuteAsync(null);
            Assert.Equal([DiagnosisStepStateEnum.Failed, DiagnosisStepStateEnum.Wait, DiagnosisStepStateEnum.Wait, DiagnosisStepStateEnum.Wait], page.Steps.Select(s => s.State));
            Assert.Equal(Helpers.Localizer.Localizer.Instance["Printer_Not_Found"], page.Steps[0].Message);
        }
        finally
        {
            Remove("DALNERIX DG2", "DG02");
            // The network printer is removed separately, because Remove handles only the USB one.
            Process.Start("DriverSetup.exe", "UNINSTALL \"DG2 LAN\"").WaitForExit();
        }
    }
}
