using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.MessageBox;
using DorbeTix.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace DorbeTix.Tests;

public class SdkTests
{
    [AvaloniaFact]
    public async Task Signed_in_user_filters_chooses_and_downloads_the_SDK_file_which_is_logged()
    {
        using var signedIn = Picking.SignIn(register: true);
        var vm = Picking.New<SDKDownViewModel>();
        vm.InitBinding();
        await Picking.Until(() => vm.SearchModels.Count == 3 && vm.Categorys.Count == 3 && vm.Platforms.Count == 6);

        vm.SearchText = "n4";
        await vm.TextInputCommand.ExecuteAsync(null);
        Assert.Equal(["DALNERIX N41"], vm.SearchModels);

        vm.SelectedProduct = "DALNERIX N41";
        vm.SelectedCategory = vm.Categorys.First(c => c.name == "打印SDK");
        vm.SelectedPlatform = vm.Platforms[2];
        await Picking.Until(() => vm.SDKName == "N41_Print_SDK_CN.zip");

        var folder = Directory.CreateTempSubdirectory("sdk download ").FullName;
        Picking.Next.Enqueue(folder);
        await vm.DownSdkCommand.ExecuteAsync(null);
        Assert.Equal(Picking.Text("Please_Enter_Scenario_Description"), await Picking.Prompt());
        Assert.Single(Picking.Next);
        Assert.Empty(Directory.GetFiles(folder));

        vm.Description = "label printing for a warehouse";
        await vm.DownSdkCommand.ExecuteAsync(null);
        Assert.Equal(Picking.Text("Download_Completed_Saved_To_Downloads"), await Picking.Prompt());
        Assert.Equal(File.ReadAllBytes(Path.Combine(StandIns.Root, "stubs/server/data/sdk/N41_Print_SDK_CN.zip")),
            File.ReadAllBytes(Path.Combine(folder, "N41_Print_SDK_CN.zip")));
        var log = JArray.Parse(StandIns.ServerState("sdkDownloads")).Last(e => (string)e["user_id"]! == SignInPublic.userId);
        Assert.Equal(("DALNERIX N41", "打印SDK", "3", "label printing for a warehouse"),
            ((string)log["product"]!, (string)log["category"]!, (string)log["platform_id"]!, (string)log["description"]!));
        Assert.EndsWith("/sdk/files/N41_Print_SDK_CN.zip", (string)log["annex_url"]);
    }

    [AvaloniaFact]
    public async Task Download_without_a_model_or_type_says_which_choice_is_missing()
    {
        using var signedIn = Picking.SignIn(register: false);
        var vm = Picking.New<SDKDownViewModel>();
        vm.Description = "test";

        await vm.DownSdkCommand.ExecuteAsync(null);
        Assert.Equal(Picking.Text("Please_Select_Printer_Model"), await Picking.Prompt());

        vm.SelectedProduct = "DALNERIX N41";
        await vm.DownSdkCommand.ExecuteAsync(null);
        Assert.Equal(Picking.Text("Please_Select_SDK_Type"), await Picking.Prompt());
    }
}

/// <summary>
/// What the SDK and after-sales tests share: a signed-in account, fresh page view models, the prompt's
/// text, and the app's file and folder pickers answered from <see cref="Next"/> (paths), as a user
/// picking them would.
/// </summary>
internal static class Picking
{
    public static readonly Queue<string> Next = new();
    private static Window? _window;

    public static T Get<T>() where T : notnull => App.Host!.Services.GetRequiredService<T>();

    /// <summary>A fresh page view model, once the main window's view model (which shows the prompts) is up.</summary>
    public static T New<T>()
    {
        Get<MainViewModel>();
        Get<PromptViewModel>().ConfirmCommand.Execute(null);
        return ActivatorUtilities.CreateInstance<T>(App.Host!.Services);
    }

    public static string Text(string key) => key.GetLanguage(Get<GlobalVariable>());

    /// <summary>The message of the prompt shown (worker threads show theirs a little later), then closes it.</summary>
    public static async Task<string?> Prompt()
    {
        await Until(() => Get<MainViewModel>().HasPromptContent);
        var message = Get<MainViewModel>().PromptContent?.Message;
        Get<PromptViewModel>().ConfirmCommand.Execute(null);
        return message;
    }

    public static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>
    /// Signs in as a new account (registered at the server stand-in when asked) and installs the
    /// pickers; disposing signs out and takes them away again.
    /// </summary>
    public static IDisposable SignIn(bool register)
    {
        var email = $"u{Guid.NewGuid():N}@example.com";
        if (register)
        {
            Gateway(("fun", "sendEmail"), ("email", email), ("event", "1"));
            var code = (string)JObject.Parse(StandIns.ServerState("codes"))["1:" + email]!;
            Gateway(("fun", "newestRegister"), ("accountType", "2"), ("email", email), ("password", "pw123456"), ("code", code));
            var user = JObject.Parse(Gateway(("fun", "newLogin"), ("accountType", "2"), ("email", email), ("password", "pw123456")))["data"]!;
            (SignInPublic.userId, SignInPublic.token) = ((string)user["userid"]!, (string)user["token"]!);
        }
        else (SignInPublic.userId, SignInPublic.token) = (Guid.NewGuid().ToString("N"), "");
        SignInPublic.userName = email;

        _ = StandIns.Server;
        if (_window == null)
        {
            var provider = Answer.For<IStorageProvider>((name, _) => name switch
            {
                "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>([Item<IStorageFile>(Next.Dequeue())]),
                "OpenFolderPickerAsync" => Task.FromResult<IReadOnlyList<IStorageFolder>>([Item<IStorageFolder>(Next.Dequeue())]),
                _ => throw new NotSupportedException(name)
            });
            _window = new Window();
            // The headless platform has no pickers; the window's storage provider is set in its place.
            typeof(TopLevel).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(_window, provider);
        }
        // The test app runs without a lifetime, and a started app can't be given one; the desktop
        // lifetime the pickers look for is set in its place.
        var lifetime = typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!;
        lifetime.SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = _window });
        return new Undo(() =>
        {
            lifetime.SetValue(Application.Current, null);
            (SignInPublic.userId, SignInPublic.userName, SignInPublic.token) = ("", "", "");
            Next.Clear();
        });
    }

    private static T Item<T>(string path) where T : class => Answer.For<T>((name, _) => name switch
    {
        "get_Name" => Path.GetFileName(path),
        "get_Path" => new Uri(path),
        "GetBasicPropertiesAsync" => Task.FromResult(new StorageItemProperties((ulong)new FileInfo(path).Length)),
        "Dispose" => null,
        _ => throw new NotSupportedException(name)
    });

    /// <summary>A call of the signed account gateway, signed as the app signs it.</summary>
    public static string Gateway(params (string Key, string Value)[] fields)
    {
        var form = new SortedDictionary<string, string>(StringComparer.Ordinal) { ["appId"] = GlobalData.AppConfig.AppId };
        foreach (var (key, value) in fields) form[key] = value;
        var signed = new SortedDictionary<string, string>(form, StringComparer.Ordinal) { ["appKey"] = GlobalData.AppConfig.AppKey };
        form["signature"] = AuthorizeHelper.ComputeSHA1Hash(string.Join("&", signed.Select(p => $"{p.Key}={p.Value}")));
        return new HttpClient().PostAsync(StandIns.Server + "/api/apiservice/apiroute", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    private sealed class Undo(Action undo) : IDisposable
    {
        public void Dispose() => undo();
    }

    /// <summary>An interface answered call by call from its member names.</summary>
    public class Answer : DispatchProxy
    {
        private Func<string, object?[]?, object?> _answer = null!;

        protected override object? Invoke(MethodInfo? method, object?[]? args) => _answer(method!.Name, args);

        public static T For<T>(Func<string, object?[]?, object?> answer) where T : class
        {
            var proxy = Create<T, Answer>();
            ((Answer)(object)proxy)._answer = answer;
            return proxy;
        }
    }
}
