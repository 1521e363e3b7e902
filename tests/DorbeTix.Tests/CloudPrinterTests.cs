/*
 * Tests the cloud printer tab against the server StandIns runs. Each test signs in a fresh,
 * certified user, binds devices to it through the server's admin routes, and reads what the shared
 * view models and the Windows-host state show. CertifiedUser leaves the user id, token and cloud
 * token in static fields (SignInPublic, AuthorizeHelper.CloudToken) that the app's helpers read
 * afterwards, so it must run before any listing or form. Listed fires the app's sign-in completion
 * event to reload the list. Tips records the prompts an action raises, and Until fails the test
 * itself when its condition never holds.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Forms;
using DorbeTix.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Tests;

public class CloudPrinterTests
{
    private static T Get<T>() where T : notnull => App.Host!.Services.GetRequiredService<T>();

    /// <summary>Registers, signs in and certifies a new user (approved as the reviewers would), as the app holds it after sign-in.</summary>
    private static async Task<string> CertifiedUser()
    {
        // A new address on every call gives each test an account with no devices bound yet.
        var email = $"cloud{Guid.NewGuid():N}@test.example";
        Gateway(("fun", "sendEmail"), ("email", email), ("event", "1"));
        // The server keeps sent codes in its state under "1:" followed by the email. The code read
        // here completes the registration.
        var code = JsonDocument.Parse(StandIns.ServerState("codes")).RootElement.GetProperty("1:" + email).GetString()!;
        Gateway(("fun", "newestRegister"), ("accountType", "2"), ("email", email), ("password", "pw123456"), ("code", code));
        var user = Gateway(("fun", "newLogin"), ("accountType", "2"), ("email", email), ("password", "pw123456")).GetProperty("data");
        // The app's helpers treat these static fields as the signed-in user, so they carry over to
        // later tests until the next call replaces them.
        SignInPublic.userId = user.GetProperty("userid").GetString()!;
        SignInPublic.token = user.GetProperty("token").GetString()!;
        // The cloud token must be set before the authentication request, because that request
        // sends it as the bearer.
        AuthorizeHelper.CloudToken = (await AuthorizeHelper.AuthorizedLoginAsync(SignInPublic.userId, SignInPublic.token)).cloud_token;
        using var client = new HttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AuthorizeHelper.CloudToken);
        await client.PostAsync(StandIns.Server + "/apiAdmin/user/v1/user/updateAuthentication",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["attest_type"] = "1", ["attest_name"] = "Tester" }));
        // The certification is approved only after it has been submitted above.
        StandIns.ServerPost("/_admin/approve?userId=" + SignInPublic.userId);
        return SignInPublic.userId;
    }

    private static JsonElement Gateway(params (string Key, string Value)[] fields) => JsonDocument.Parse(Picking.Gateway(fields)).RootElement;

    private static async Task Until(Func<bool> done)
    {
        // Up to 200 × 50 ms, 10 seconds. Unlike the waits in the other classes, a timeout here
        // fails the assertion.
        for (int i = 0; i < 200 && !done(); i++) await Task.Delay(50);
        Assert.True(done());
    }

    /// <summary>The cloud list after the sign-in check (the completion event), once it shows the devices <paramref name="serials"/>.</summary>
    private static async Task<AddCloudPrinterViewModel> Listed(params string[] serials)
    {
        var page = Get<AddCloudPrinterViewModel>();
        await Get<IGlobalEvent>().Exec_AddCloudPrinterCompleteCheck();
        // Matches the serials exactly and in order; with no serials given, it waits for an empty
        // list.
        await Until(() => page.PrinterManagements.Select(p => p.SN).SequenceEqual(serials));
        return page;
    }

    /// <summary>Runs <paramref name="action"/> and returns the tips it shows.</summary>
    private static async Task<List<string?>> Tips(Func<Task> action)
    {
        var tips = new List<string?>();
        // The bool the event passes is ignored, and only the message is kept, including null.
        Func<bool, string?, Task> record = (_, message) => { tips.Add(message); return Task.CompletedTask; };
        Get<IGlobalEvent>().Bind_PromptSwitchCalk(record, true);
        try { await action(); }
        finally { Get<IGlobalEvent>().Bind_PromptSwitchCalk(record, false); }
        return tips;
    }

    private static string Text(string key) => key.GetLanguage(Get<GlobalVariable>());

    /// <summary>
    /// Keeps the first 8 hex digits of a new GUID, uppercased. For example, "CP" becomes something
    /// like "CP3F9A0B12", 10 characters in all.
    /// </summary>
    private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

    [AvaloniaFact]
    public async Task The_list_shows_the_bound_devices_and_installs_their_local_cloud_printers()
    {
        var userId = await CertifiedUser();
        string sn1 = Unique("CP"), sn2 = Unique("Y100");
        StandIns.ServerPost($"/_admin/device?userId={userId}&sn={sn1}&model=DALNERIX%20CP58&name=Shop");
        // Only this device is given a command value.
        StandIns.ServerPost($"/_admin/device?userId={userId}&sn={sn2}&model=DALNERIX%20Y100&name=Store&command=TSPL");

        var page = await Listed(sn1, sn2);

        Assert.Equal(["Shop", "Store"], page.PrinterManagements.Select(p => p.CustomName));
        // The local printers are created after the list shows. Waiting on the registry means the
        // printer and port checks below run only once both exist.
        await Until(() => StandIns.WinhostState("registry").Contains(sn1) && StandIns.WinhostState("registry").Contains(sn2));
        // The host lists the printer with the serial in its first two fields and a TCP/IP port
        // named after that serial.
        Assert.Contains($"{sn1}\t{sn1}\t{sn1} TCP/IP Port", StandIns.WinhostState("printers"));
        // The second device's port, named after its serial, points at the loopback address.
        Assert.Contains($"{sn2} TCP/IP Port\t127.0.0.1\t9119", StandIns.WinhostState("ports"));
        Assert.Contains($"Printers\\{sn1}\\PrinterDriverData\tSN\tREG_SZ\t{sn1}", StandIns.WinhostState("registry"));
        await Until(() => StandIns.WinhostState("services").Contains("CloudDriven/Service/install_service_silent.vbs"));
    }

    [AvaloniaFact]
    public async Task Adding_a_device_binds_it_and_refreshes_the_list()
    {
        await CertifiedUser();
        var sn = Unique("CP");
        var page = await Listed();
        var form = Get<InputCloudPrinterInfoViewModel>();
        form.Name = "Front desk";
        form.EquipmentSn = sn;
        form.EquipmentSecret = "secret";

        // The shared form is filled as a user would fill it, and its confirm binds the device and
        // raises the tip.
        Assert.Contains(Text("Add_Success"), await Tips(() => form.ConfirmCommand.ExecuteAsync(null)));

        await Until(() => page.PrinterManagements.Count == 1 && page.PrinterManagements[0].SN == sn);
        // The form sets no model, so the row shows the model the server reports for the device.
        Assert.Equal("DALNERIX CP58", page.PrinterManagements[0].Model);
    }

    [AvaloniaFact]
    public async Task Adding_a_bound_serial_or_empty_fields_is_refused()
    {
        var userId = await CertifiedUser();
        var sn = Unique("CP");
        StandIns.ServerPost($"/_admin/device?userId={userId}&sn={sn}&name=Kitchen");
        var form = Get<InputCloudPrinterInfoViewModel>();

        // The first pass reuses a serial that is already bound, under another name. The second
        // leaves the name empty and uses a serial nobody has.
        foreach (var (name, serial, tip) in new[] { ("Other", sn, "Printer_Already_Exists"), ("", Unique("CP"), "Not_Entered") })
        {
            form.Name = name;
            form.EquipmentSn = serial;
            Assert.Contains(Text(tip), await Tips(() => form.ConfirmCommand.ExecuteAsync(null)));
        }
        // Neither refused attempt added a device, so the cloud still holds only the one bound by
        // the admin route.
        Assert.Single(CloudPrinterHelper.GetCloudDevices(1, 100, AuthorizeHelper.CloudToken)!);
    }

    [AvaloniaFact]
    public async Task A_self_test_page_shows_in_the_print_jobs()
    {
        var userId = await CertifiedUser();
        var sn = Unique("CP");
        StandIns.ServerPost($"/_admin/device?userId={userId}&sn={sn}");
        var row = (await Listed(sn)).PrinterManagements[0];
        var autoInstall = Get<AutoInstallViewModel>();

        await row.PrintSelfTestCommand.ExecuteAsync(null);
        // The row itself is the command argument, and the list it opens becomes the auto-install
        // page's message box.
        await row.ShowPrintTaskCommand.ExecuteAsync(row);

        var jobs = Assert.IsType<CloudPrintJobListViewModel>(autoInstall.CurrentMessageBox);
        await Until(() => jobs.PrintJobCount == 1);
        Assert.Equal(CloudPrintTaskStatusEnum.Waiting, jobs.PrintTaskList[0].StatusMessage);
        Assert.NotNull(jobs.PrintTaskList[0].SubmitTime);
        jobs.CancelCommand.Execute(null);
    }

    [AvaloniaFact]
    public async Task Clearing_pending_prints_cancels_the_tasks_MelteVia_posted()
    {
        var userId = await CertifiedUser();
        var sn = Unique("CP");
        StandIns.ServerPost($"/_admin/device?userId={userId}&sn={sn}");
        var row = (await Listed(sn)).PrinterManagements[0];
        using var client = new HttpClient { DefaultRequestHeaders = { Authorization = new("Bearer", AuthorizeHelper.CloudToken) } };
        // The push keys are fetched with the same bearer token the app uses.
        var keys = JsonDocument.Parse(await client.GetStringAsync(StandIns.Server + "/apiAdmin/user/v1/equipment/getPushVerifyInfo")).RootElement.GetProperty("data");
        string key = keys.GetProperty("user_key").GetString()!, timestamp = "1700000000";
        // The signature is the lowercase hex HMAC-SHA256 of user_key followed by the timestamp,
        // keyed with user_secret.
        var signature = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(keys.GetProperty("user_secret").GetString()!), Encoding.UTF8.GetBytes(key + timestamp))).ToLowerInvariant();
        // The raw string uses $$, so single braces stay literal JSON and {{...}} interpolate. The
        // task is posted outside the app, straight to the print API.
        await client.PostAsync(StandIns.Server + "/api/v1/printTask", new StringContent(
            $$"""{"user_key":"{{key}}","timestamp":{{timestamp}},"signature":"{{signature}}","equipment_sn":"{{sn}}","content":"x","print_type":"ESC","orderNo":""}""", Encoding.UTF8, "application/json"));

        // Cancelling the row's pending tasks must also cover this task, which the app never saw.
        Assert.Contains(Text("Completed"), await Tips(() => row.CancelTaskCommand.ExecuteAsync(null)));

        // A new job list on the row reloads its tasks and shows the posted one as cancelled.
        var jobs = new CloudPrintJobListViewModel(row, Get<IGlobalEvent>());
        await Until(() => jobs.PrintJobCount == 1);
        Assert.Equal(CloudPrintTaskStatusEnum.Cancelled, jobs.PrintTaskList[0].StatusMessage);
    }

    [AvaloniaFact]
    public async Task Unbinding_leaves_the_other_device_and_removes_its_local_printer()
    {
        var userId = await CertifiedUser();
        string sn1 = Unique("CP"), sn2 = Unique("CP");
        StandIns.ServerPost($"/_admin/device?userId={userId}&sn={sn1}&model=DALNERIX%20CP58");
        StandIns.ServerPost($"/_admin/device?userId={userId}&sn={sn2}&model=DALNERIX%20CP58");
        var page = await Listed(sn1, sn2);
        // The unbind must find sn1's local printer to remove, so this waits until its registry
        // entry exists.
        await Until(() => StandIns.WinhostState("registry").Contains(sn1));

        // The first row is sn1, as the list order asserted above shows.
        await page.PrinterManagements[0].UnbindEquipmentCommand.ExecuteAsync(null);

        await Until(() => page.PrinterManagements.Select(p => p.SN).SequenceEqual([sn2]));
        // The tab after the serial makes only sn1's own line count.
        Assert.DoesNotContain(sn1 + "\t", StandIns.WinhostState("printers"));
    }
}
