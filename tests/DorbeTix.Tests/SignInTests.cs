/*
 * Runs sign-up, log-in, password reset, remembered log-in and enterprise certification through the
 * view models against the server StandIns provides, plus a few helper checks that need no UI.
 * SignedOut gives a signed-out shell, and Register opens the overlay and uses the verification
 * code Code finds in StandIns.Log. LogIn fills and submits the login form, and Prompt reads the
 * message the last step left up. Posting wraps commands that must reach the server, and NewPhone
 * gives each run fresh accounts.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Tests;

/// <summary>Runs alone: the signed-in user is process-wide, so no other test may sign in meanwhile.</summary>
[CollectionDefinition(nameof(SignInTests), DisableParallelization = true)]
public class SignInCollection { }

/// <summary>Sign-in (register, log in, reset, remember, log out) and certification, through the view models against the server stand-in.</summary>
[Collection(nameof(SignInTests))]
public class SignInTests
{
    /// <summary>
    /// Counter that keeps accounts made within the same clock tick distinct.
    /// </summary>
    private static int _accounts;
    private static T Get<T>() where T : notnull => App.Host!.Services.GetRequiredService<T>();
    private static string Text(string key) => StringEx.GetLanguage(key, Get<GlobalVariable>());
    /// <summary>
    /// Throws if no prompt is up, so it is read only right after a step that shows one.
    /// </summary>
    private static string Prompt => Get<MainViewModel>().PromptContent!.Message;
    /// <summary>
    /// Builds an 11-digit number: 139 followed by eight zero-padded digits of (ticks/10 + counter)
    /// modulo 100000000. For example, a sum of 12300000042 gives 13900000042, which fits the phone
    /// rule checked below.
    /// </summary>
    private static string NewPhone() => "139" + ((DateTime.Now.Ticks / 10 + Interlocked.Increment(ref _accounts)) % 100000000).ToString("D8");

    private static async Task Until(Func<bool> done)
    {
        // Polls up to 200 times 50 ms apart, about 10 seconds, and returns quietly on timeout.
        for (int i = 0; i < 200 && !done(); i++) await Task.Delay(50);
    }

    /// <summary>A command that posts to the server: it hands the UI thread back while the request is out.</summary>
    private static Task Posting(Task command)
    {
        // A task already complete means the command never yielded while a request was out.
        Assert.False(command.IsCompleted);
        return command;
    }

    /// <summary>The main view model, signed out, with the stand-in server set and the tabs built.</summary>
    private static async Task<MainViewModel> SignedOut()
    {
        // Touches StandIns.Server so it is set up before any command runs.
        _ = StandIns.Server;
        var main = Get<MainViewModel>();
        await Until(() => Get<CloudPrinterViewModel>().TabItems != null);
        // Logs out whatever an earlier test left signed in, once the tabs exist.
        main.LogOut();
        return main;
    }

    /// <summary>Opens the login overlay, switches to Register and registers with the code the stand-in logged.</summary>
    private static async Task Register(MainViewModel main, string account, string password)
    {
        await main.LogInCommand.ExecuteAsync(null);
        Get<SigninViewModel>().Register();
        var register = Get<RegisterViewModel>();
        register.TxtPhoneNumber = account;
        register.IsGetVerificationCodeButtonEnabled = true; // the 60 s of an earlier code are over
        await Posting(register.GetVerificationCodeCommand.ExecuteAsync(null));
        register.VerificationCode = await Code("register", account);
        register.Password = password;
        register.ConfirmPassword = password + "x";
        // Mismatched passwords must give the localized PasswordsDiffer text; only the matching
        // attempt below is required to reach the server.
        await register.RegisterCommand.ExecuteAsync(null);
        Assert.Equal(Text("PasswordsDiffer"), Prompt);

        register.ConfirmPassword = password;
        await Posting(register.RegisterCommand.ExecuteAsync(null));
        // The success text is the server's own, not from the language table, and the overlay goes
        // back to the login form.
        Assert.Equal("registered", Prompt);
        Assert.Same(Get<LogInViewModel>(), Get<SigninViewModel>().CurrentContent);
    }

    private static async Task<string> Code(string purpose, string account)
    {
        string? line = null;
        // Takes the last matching log line so a newer code for the same account wins; the
        // assignment inside the predicate carries the line out of the wait.
        await Until(() => (line = StandIns.Log.ToArray().LastOrDefault(l => l.StartsWith($"[code] {purpose} {account}: "))) != null);
        return line!.Split(": ")[1];
    }

    private static async Task LogIn(string account, string password, bool remember = false)
    {
        var login = Get<LogInViewModel>();
        login.TxtPhoneNumber = account;
        login.Password = password;
        login.RememberPassword = remember;
        await login.SignInCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task Register_and_log_in_by_email_and_by_phone_then_log_out()
    {
        var main = await SignedOut();
        foreach (var account in new[] { $"user{NewPhone()}@mail.test", NewPhone() })
        {
            await Register(main, account, "secret1");

            // Empty fields, a too-short password and a wrong password each leave the user signed
            // out; only the wrong password is answered with the server's own text.
            await LogIn("", "");
            Assert.Equal(Text("Please_Enter_Account_And_Password"), Prompt);
            await LogIn(account, "abc");
            Assert.Equal(Text("PasswordLengthInvalid"), Prompt);
            await LogIn(account, "secret2");
            Assert.Equal("wrong password", Prompt);
            Assert.Equal(Text("Not_Logged_In"), main.UserName);

            await Posting(LogIn(account, "secret1"));
            Assert.Equal(account, main.UserName);
            Assert.Null(main.SigninContent);

            // When signed in, the login command opens the user popup instead of the overlay.
            await main.LogInCommand.ExecuteAsync(null);
            Assert.True(main.IsUserPopupOpen);
            main.LogOutCommand.Execute(null);
            Assert.Equal(Text("Not_Logged_In"), main.UserName);
            Assert.False(main.IsUserPopupOpen);
        }
    }

    [AvaloniaFact]
    public async Task Reset_password_then_log_in_with_the_new_one()
    {
        var main = await SignedOut();
        var phone = NewPhone();
        await Register(main, phone, "oldpass1");

        Get<SigninViewModel>().ForgotPassword();
        var reset = Get<ResetPasswordViewModel>();
        reset.TxtPhoneNumber = phone;
        await Posting(reset.GetVerificationCodeCommand.ExecuteAsync(null));
        reset.VerificationCode = await Code("reset", phone);
        reset.Password = reset.ConfirmPassword = "newpass1";
        await Posting(reset.ResetPasswordCommand.ExecuteAsync(null));
        Assert.Equal("password changed", Prompt);
        // After the reset the overlay is back on the login form, and below only the new password
        // works.
        Assert.Same(Get<LogInViewModel>(), Get<SigninViewModel>().CurrentContent);

        await LogIn(phone, "oldpass1");
        Assert.Equal("wrong password", Prompt);
        await LogIn(phone, "newpass1");
        Assert.Equal(phone, main.UserName);
    }

    [AvaloniaFact]
    public async Task Remember_password_signs_in_at_start_and_a_missing_file_still_opens_the_login()
    {
        var main = await SignedOut();
        // The saved-credentials file sits in the working directory; its content is kept and
        // written back in finally.
        var file = Path.GetFullPath("AccountPassword.xml");
        var saved = File.ReadAllText(file);
        try
        {
            var account = $"auto{NewPhone()}@mail.test";
            await Register(main, account, "secret1");
            await LogIn(account, "secret1", remember: true);
            Assert.Contains($"<Account>{account}</Account>", File.ReadAllText(file));
            main.LogOut();

            // What the start does (MainViewModel's constructor runs AutoLogin).
            var autoLogin = typeof(MainViewModel).GetMethod("AutoLogin", BindingFlags.NonPublic | BindingFlags.Instance)!;
            // AutoLogin is private and takes the two sign-in services; invoking it by reflection
            // repeats the start-up sign-in without building a new view model.
            await (Task)autoLogin.Invoke(main, [Get<SignInLanguageAdmin>(), Get<SignInPublic>()])!;
            await Until(() => main.UserName == account);
            Assert.Equal(account, main.UserName);
            main.LogOut();

            // With the file gone, the overlay still opens and Remember is left off.
            File.Delete(file);
            await main.LogInCommand.ExecuteAsync(null);
            Assert.Same(Get<SigninViewModel>(), main.SigninContent);
            Assert.False(Get<LogInViewModel>().RememberPassword);
            Get<SigninViewModel>().Cancel();
            Assert.Null(main.SigninContent);
        }
        finally
        {
            File.WriteAllText(file, saved);
        }
    }

    [Fact]
    public void Sign_content_hash_and_account_rules()
    {
        Assert.Equal("appId=a&appKey=k&fun=newLogin", SignInPublic.GetSignContent(new SortedDictionary<string, string> { ["fun"] = "newLogin", ["appKey"] = "k", ["appId"] = "a" }));
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", SignInPublic.SHA("abc"));
        Assert.True(SignInPublic.IsEmail("a.b-c@mail.example.com"));
        // An address needs a dotted domain, so a@b fails, and null gives false rather than
        // throwing.
        Assert.False(SignInPublic.IsEmail("13800138000") || SignInPublic.IsEmail("a@b") || SignInPublic.IsEmail(null!));
        var rules = new SignInPublic();
        Assert.True(rules.IsPhoneNumber("13800138000"));
        // Ten digits and a number starting 12 are both refused.
        Assert.False(rules.IsPhoneNumber("1380013800") || rules.IsPhoneNumber("12800138000") || rules.IsPhoneNumber("a@b.cn"));
    }

    [Fact]
    public void A_log_name_with_a_dot_can_be_set_up_again()
    {
        var name = $"SignIn.{Guid.NewGuid():N}";
        var log = new Logs.LogHelper();
        log.Init(StandIns.Work, name);
        // Setting up the same name twice must not fail, and the file name has its dots replaced by
        // underscores.
        log.Init(StandIns.Work, name);
        log.WriteDebug(name, "written");
        Assert.Contains("written", File.ReadAllText(Path.Combine(StandIns.Work, name.Replace(".", "_") + ".log")));
    }

    [Fact]
    public void A_region_file_reads_its_cities_and_districts()
    {
        var xml = "<RegionItemModel id=\"11\" name=\"P1\" level=\"1\"><children id=\"1101\" name=\"C1\" level=\"2\"><children id=\"110101\" name=\"D1\" level=\"3\" /></children></RegionItemModel>";
        // Deserializing needs nothing from the constructor argument; nested children elements
        // become the Children lists.
        var province = new XmlDataService(null!).XmlDeserialize<Models.RegionItemModel>(new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml))));
        Assert.Equal("D1", province.Children[0].Children[0].Name);
    }

    [AvaloniaFact]
    public async Task Cloud_tab_gate_and_enterprise_certification()
    {
        var main = await SignedOut();
        var cloud = Get<CloudPrinterViewModel>();
        var auth = Get<AuthorizeCertificationViewModel>();
        var account = $"cert{NewPhone()}@mail.test";
        await Register(main, account, "secret1");
        await LogIn(account, "secret1");

        // Not certified (status 0): the wizard at step 1.
        await Until(() => AuthorizeHelper.AuthorizeStatus != null && cloud.CurrentContent == auth);
        Assert.Equal(0, AuthorizeHelper.AuthorizeStatus.status);
        Assert.Same(auth, cloud.CurrentContent);
        Assert.Equal(1, auth.CurrentStep);

        await auth.NextStepCommand.ExecuteAsync(null);
        var fill = Assert.IsType<FillCertificationInfoViewModel>(auth.CurrentStepContent);
        Assert.False(fill.IsIndividualUser);
        // Moving on with an empty form prompts for required fields and stays on step 2.
        await auth.NextStepCommand.ExecuteAsync(null);
        Assert.Equal(Text("Please_Enter_Required"), Prompt);
        Assert.Equal(2, auth.CurrentStep);

        // Provinces load later. Each selection below relies on choosing the level above having
        // filled the next list at once.
        await Until(() => fill.EnterpriseProvinces.Count > 0);
        fill.EnterpriseName = "Acme Printing Ltd";
        fill.EnterpriseShortName = "Acme";
        fill.SocialCreditCode = "91330000MA2ABCDE1X";
        fill.EnterpriseAuthenticatorName = "Li Lei";
        fill.EnterpriseBusinessArea = "No 1 Printer Road";
        fill.SelectedEnterpriseProvince = fill.EnterpriseProvinces[0];
        fill.SelectedEnterpriseCity = fill.EnterpriseCities[0];
        fill.SelectedEnterpriseDistrict = fill.EnterpriseDistricts[0];
        var picture = Path.Combine(StandIns.Work, "licence.png");
        File.WriteAllBytes(picture, [0x89, 0x50, 0x4E, 0x47, 1, 2, 3]);
        fill.BusinessLicenseImagePath = picture;
        fill.HasBusinessLicenseImage = true;
        await auth.NextStepCommand.ExecuteAsync(null);

        Assert.Equal(3, auth.CurrentStep);
        Assert.IsType<SubmitForReviewViewModel>(auth.CurrentStepContent);
        // Certifications are keyed by the signed-in user id, and the expected district is whatever
        // the first district entry was.
        var cert = JsonDocument.Parse(StandIns.ServerState("certifications")).RootElement.GetProperty(SignInPublic.userId);
        Assert.Equal(2, cert.GetProperty("attest_type").GetInt32());
        Assert.Equal("Acme Printing Ltd", cert.GetProperty("company_name").GetString());
        Assert.Equal(fill.EnterpriseDistricts[0].Name, cert.GetProperty("district").GetString());
        // The part of the licence URL after /files/ is the upload key, and the stored hash must be
        // the lowercase hex SHA-1 of the file bytes.
        var key = cert.GetProperty("business_license_url").GetString()!.Split("/files/")[1];
        var upload = JsonDocument.Parse(StandIns.ServerState("uploads")).RootElement.GetProperty(key);
        Assert.Equal(Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(picture))).ToLowerInvariant(), upload.GetProperty("hash").GetString());

        // Submitted (3): the gate keeps step 3.
        await cloud.SigninCheckCalk();
        Assert.Same(auth, cloud.CurrentContent);
        Assert.Equal(3, auth.CurrentStep);

        // Approved (1): the cloud printers list.
        StandIns.ServerPost($"/_admin/approve?userId={SignInPublic.userId}");
        await cloud.SigninCheckCalk();
        Assert.Same(Get<AddCloudPrinterViewModel>(), cloud.CurrentContent);
        main.LogOut();
    }
}
