/*
 * Shows the main window headlessly and checks the tab shell: how the tabs are built and titled in
 * each language, that selecting a tab swaps the current content, and that a tip prompt opens and
 * closes.
 */
using Avalonia.Headless.XUnit;
using DorbeTix.Helpers;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.MessageBox;
using DorbeTix.ViewModels.Pages;
using DorbeTix.Views;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Tests;

public class ShellTests
{
    private static T Get<T>() where T : notnull => App.Host!.Services.GetRequiredService<T>();

    private static async Task<MainViewModel> ShownMainWindow()
    {
        var main = Get<MainViewModel>();
        new MainWindow { DataContext = main }.Show();
        // The tabs and the starting content appear only after the window is shown, so this polls
        // up to about 5 seconds for both.
        for (int i = 0; i < 100 && (main.BottomTabItems == null || main.CurrentContent == null); i++) await Task.Delay(50);
        return main;
    }

    [AvaloniaFact]
    public async Task Start_builds_the_nine_tabs_in_the_configured_language()
    {
        var main = await ShownMainWindow();

        // Six top tabs plus the three bottom ones make the nine of the test's name; the sixth top
        // tab is visible in this language and hidden in English.
        Assert.Equal(["自动安装驱动", "固件升级", "打印诊断", "Renvoro标签", "SDK对接", "售后维修"], main.TopTabItems!.Select(t => t.Header));
        Assert.Equal(3, main.BottomTabItems!.Count);
        Assert.All(main.TopTabItems!.Concat(main.BottomTabItems), t => Assert.NotNull(t.Content));
        Assert.IsType<AutoInstallViewModel>(main.CurrentContent);
        Assert.True(main.TopTabItems![5].IsVisible);

        main.SelectTabCommand.Execute(main.TopTabItems[1]);
        Assert.IsType<FirmwareUpgradeViewModel>(main.CurrentContent);
    }

    [AvaloniaFact]
    public async Task Switching_to_English_retitles_the_tabs_and_is_saved()
    {
        var main = await ShownMainWindow();
        var about = Get<AboutUsViewModel>();
        try
        {
            about.LanguageType = about.LanguageTypes.First(l => l.Name == "en-US");
            // Changing language moves the shell to the About page, so this waits for that before
            // reading the new titles.
            for (int i = 0; i < 100 && main.CurrentContent != about; i++) await Task.Delay(50);

            Assert.Equal("Auto Install Driver", main.TopTabItems![0].Header);
            Assert.Equal("About Us", main.BottomTabItems![2].Header);
            Assert.False(main.TopTabItems![5].IsVisible);
            // The language is written to the saved config file straight away.
            Assert.Contains("\"Language\": \"en-US\"", File.ReadAllText(Models.BaseConfigs.AppConfig.SavePath));
        }
        finally
        {
            // Puts the language back so later tests still see the original titles, then waits for
            // the first header to change back.
            about.LanguageType = about.LanguageTypes.First(l => l.Name == "zh-CN");
            for (int i = 0; i < 100 && main.TopTabItems![0].Header != "自动安装驱动"; i++) await Task.Delay(50);
        }
    }

    [AvaloniaFact]
    public async Task Tipsshow_shows_the_message_and_OK_closes_it()
    {
        var main = await ShownMainWindow();
        await Get<PublicHelper>().Tipsshow("hello");
        Assert.True(main.HasPromptContent);
        Assert.Equal("hello", main.PromptContent!.Message);

        await Get<PromptViewModel>().ConfirmCommand.ExecuteAsync(null);
        Assert.False(main.HasPromptContent);
    }
}
