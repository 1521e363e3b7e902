/*
 * Checks that building the main window model fetches the model catalogue, splits it into two
 * dictionaries and checks the server version, and that About repeats the version check.
 * Keeping_the_catalogue wraps every test. It first makes sure the app's own pages exist and saves
 * the catalogue and server address. Afterwards it restores them and resets the server's version to
 * the app's own, so later tests are offered no newer build. NewMain runs the constructor on a
 * fresh instance, while Get resolves from the container.
 */
using Avalonia.Headless.XUnit;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.Forms;
using DorbeTix.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Tests;

/// <summary>The model catalogue and the version check, as the main window's start and About run them.</summary>
public class CatalogueTests
{
    private static T Get<T>() where T : notnull => App.Host!.Services.GetRequiredService<T>();

    // A main window model built as the program builds its own: the catalogue and the version check run from its constructor.
    private static MainViewModel NewMain() => ActivatorUtilities.CreateInstance<MainViewModel>(App.Host!.Services);

    private static async Task Keeping_the_catalogue(Func<Task> test)
    {
        // The app itself is built first, as at its start, from the served catalogue: the shared pages a main window
        // model made here builds must not be built first while the server is down.
        Get<MainViewModel>();
        // Waits at most 100 × 50 ms, 5 seconds, for the auto-install pages to be built.
        for (int i = 0; i < 100 && Get<AutoInstallViewModel>().CurrentContent == null; i++) await Task.Delay(50);
        // The address saved is StandIns.Server, not the config value. A test that points the
        // config elsewhere is therefore undone by the restore below.
        var (models, seagull, server) = (GlobalData.AppConfig.DicModelInfo, GlobalData.AppConfig.DicModelInfoSeagull, StandIns.Server);
        try { await test(); }
        finally
        {
            (GlobalData.AppConfig.DicModelInfo, GlobalData.AppConfig.DicModelInfoSeagull, GlobalData.AppConfig.Server) = (models, seagull, server);
            // Runs even when the test fails, so a version set by one test never reaches the next.
            StandIns.ServerPost($"/_admin/version?version={GlobalData.AppConfig.Version}&popup=1");
        }
    }

    [AvaloniaFact]
    public Task Start_splits_the_catalogue_and_offers_a_newer_version() => Keeping_the_catalogue(async () =>
    {
        var autoInstall = Get<AutoInstallViewModel>();
        // %20 encodes the space in the message that the prompt shows later.
        StandIns.ServerPost("/_admin/version?version=9.1.0&msg=Newer%20build&popup=1");
        var main = NewMain();

        // Five catalogue models stay in DicModelInfo in the asserted order, and one goes to
        // DicModelInfoSeagull.
        Assert.Equal(["DALNERIX N41", "DALNERIX N31", "DALNERIX N32", "DALNERIX SP410BT", "DALNERIX D45"], GlobalData.AppConfig.DicModelInfo.Keys);
        Assert.Equal(["DALNERIX LP80"], GlobalData.AppConfig.DicModelInfoSeagull.Keys);
        // The package path from the catalogue comes back prefixed with the server address.
        Assert.Equal(StandIns.Server + "/download/driver/DALNERIX_N3x_1.1.0_silent.zip", GlobalData.AppConfig.DicModelInfo["DALNERIX N32"].silent_annex_url);
        // A newer version shows no blocking prompt. The offer arrives later as a message box,
        // which is waited for below.
        Assert.False(main.HasPromptContent);

        for (int i = 0; i < 100 && autoInstall.CurrentMessageBox is not VersionUpdatePromptViewModel; i++) await Task.Delay(50);
        var prompt = Assert.IsType<VersionUpdatePromptViewModel>(autoInstall.CurrentMessageBox);
        Assert.Equal(("9.1.0", "Newer build"), (prompt.version, prompt.Msg));
        await prompt.CancelCommand.ExecuteAsync(null);
        Assert.Null(autoInstall.CurrentMessageBox);
    });

    [AvaloniaFact]
    public Task About_says_VersionTip_when_the_server_has_the_same_version() => Keeping_the_catalogue(async () =>
    {
        var main = Get<MainViewModel>();
        StandIns.ServerPost($"/_admin/version?version={GlobalData.AppConfig.Version}&popup=1");

        await Get<AboutUsViewModel>().VersionUpdateCommand.ExecuteAsync(null);

        Assert.True(main.HasPromptContent);
        Assert.Equal("VersionTip".GetLanguage(Get<GlobalVariable>()), main.PromptContent!.Message);
        await main.PromptContent.ConfirmCommand.ExecuteAsync(null);
    });

    [AvaloniaFact]
    public Task Server_down_shows_Resource_Fetch_Failed_and_About_VersionTip() => Keeping_the_catalogue(async () =>
    {
        // Nothing listens on a free loopback port, so every request to the server fails.
        GlobalData.AppConfig.Server = "http://127.0.0.1:" + StandIns.FreePort();
        var main = NewMain();

        Assert.True(main.HasPromptContent);
        Assert.Equal("Resource_Fetch_Failed".GetLanguage(Get<GlobalVariable>()), main.PromptContent!.Message);
        // A failed fetch leaves the catalogue empty, which the wrapper's restore undoes.
        Assert.Empty(GlobalData.AppConfig.DicModelInfo);

        await Get<AboutUsViewModel>().VersionUpdateCommand.ExecuteAsync(null);
        // With the server unreachable, About also answers VersionTip, the same text shown when the
        // versions match.
        Assert.Equal("VersionTip".GetLanguage(Get<GlobalVariable>()), main.PromptContent!.Message);
        await main.PromptContent.ConfirmCommand.ExecuteAsync(null);
    });
}
