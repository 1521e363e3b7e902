/*
 * Sets up and starts the application. The constructor builds a generic host with Serilog logging
 * and a container of view models, views and helpers, most of them singletons, then starts it.
 * Initialize loads the global data and the language list from an embedded XML asset, picks the
 * configured language and loads it into the Localizer before the App's XAML is loaded. Once the
 * framework is ready, a desktop window or a single view is created, and its DataContext is the
 * shared MainViewModel from the container. Initialize and the later methods read Host, so they
 * depend on the constructor having run first.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using Avalonia.Themes.Fluent;
using CommunityToolkit.Mvvm.Messaging;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Localizer;
using DorbeTix.Logs;
using DorbeTix.Model;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Forms;
using DorbeTix.ViewModels.MessageBox;
using DorbeTix.ViewModels.Pages;
using DorbeTix.Views;
using DorbeTix.Views.Controls;
using DorbeTix.Views.Forms;
using DorbeTix.Views.MessageBox;
using DorbeTix.Views.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System.Linq;

namespace DorbeTix;

public partial class App : Application
{
    /// <summary>
    /// Stays null until the constructor assigns it. Code elsewhere that resolves services through
    /// Host.Services needs the constructor to have finished.
    /// </summary>
    public static IHost? Host;
    public App()
    {
        Host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
            .UseSerilog()
            .ConfigureServices((hostContext, services) =>
            {
                // Every consumer of IMessenger gets the one process-wide
                // WeakReferenceMessenger.Default. It holds recipients weakly, so they can be
                // collected without unregistering.
                services.AddSingleton<IMessenger>(provider =>
                {
                    return WeakReferenceMessenger.Default;
                });

                // Transient, so each resolution creates a new instance. The singletons below share
                // one instance for the host's lifetime.
                services.AddTransient<PrinterManagementSingleViewModel>();

                services.AddSingleton<MainWindow>();
                services.AddSingleton<MainViewModel>();
                services.AddSingleton<MainView>();
                services.AddSingleton<AutoInstallViewModel>();
                services.AddSingleton<UsbDeviceWatcher>();
                services.AddSingleton<LocalPrinterViewModel>();
                services.AddSingleton<LocalPrinterView>();
                services.AddSingleton<CloudPrinterViewModel>();
                services.AddSingleton<AuthorizeCertificationViewModel>();
                services.AddSingleton<AddCloudPrinterViewModel>();
                services.AddSingleton<CloudPrinterFunctionViewModel>();
                services.AddSingleton<LocalPrinterFunctionViewModel>();
                services.AddSingleton<NetworkPrinterFunctionViewModel>();
                services.AddSingleton<SDKDownViewModel>();
                services.AddSingleton<InputCloudPrinterInfoViewModel>();
                services.AddSingleton<HelpDeviceInfoViewModel>();
                services.AddSingleton<NetworkPrinterViewModel>();
                services.AddSingleton<UDPSearchPrinterViewModel>();
                services.AddSingleton<HandAddPrinterViewModel>();
                services.AddSingleton<LANNetworkConfigurationViewModel>();

                services.AddSingleton<FirmwareUpgradeViewModel>();
                services.AddSingleton<CloudUpgradeViewModel>();
                services.AddSingleton<CloudUpgradeFunctionViewModel>();
                services.AddSingleton<LocalUpgradeViewModel>();
                services.AddSingleton<PrintDiagnosisViewModel>();
                services.AddSingleton<GeneralPrintDiagnosisViewModel>();
                services.AddSingleton<RenvoroLabelViewModel>();
                services.AddSingleton<RenvoroTagViewModel>();
                services.AddSingleton<RenvoroCloudCollectionViewModel>();
                // Transient like PrinterManagementSingleViewModel, so each resolution gets a fresh
                // instance.
                services.AddTransient<BluetoothPasswordInputViewModel>();

                services.AddSingleton<AfterSalesViewModel>();
                services.AddSingleton<SelfServiceRepairViewModel>();
                services.AddSingleton<ServiceOutletsViewModel>();
                services.AddSingleton<PartsMallViewModel>();
                services.AddSingleton<SigninViewModel>();
                services.AddSingleton<RemoteInstallServiceViewModel>();
                services.AddSingleton<LogInViewModel>();
                services.AddSingleton<RegisterViewModel>();
                services.AddSingleton<ResetPasswordViewModel>();

                services.AddSingleton<ToolboxViewModel>();
                services.AddSingleton<AboutUsViewModel>();
                services.AddSingleton<FeedbackViewModel>();


                services.AddSingleton<PostRequest>();
                services.AddSingleton<SignInPublic>();
                services.AddSingleton<SignInLanguageAdmin>();
                services.AddSingleton<PrinterHelper>();
                services.AddSingleton<HttpDown>();
                services.AddSingleton<LogHelper>();
                services.AddSingleton<DALNERIXPrinter>();
                services.AddSingleton<GlobalVariable>();
                services.AddSingleton<Localizer>();
                services.AddSingleton<XmlDataService>();
                services.AddSingleton<PromptViewModel>();
                services.AddSingleton<PublicHelper>();
                services.AddSingleton<BluetoothInstallDriverViewModel>();
                // Consumers ask for IGlobalEvent, and all of them receive the same GlobalEvent
                // instance.
                services.AddSingleton<IGlobalEvent, GlobalEvent>();
                services.AddSingleton<VersionUpdatePromptViewModel>();
            })
            .Build();

        // Starts the host synchronously, before the application view model is created and before
        // Avalonia calls Initialize.
        Host.Start();
        ApplicationViewModel applicationViewModel = new ApplicationViewModel();
        // This is the DataContext of the Application object itself, not of any window.
        DataContext = applicationViewModel;
    }

    public override void Initialize()
    {
        GlobalData.Init();
        //绑定语言
        GlobalVariable globalVariable = Host.Services.GetRequiredService<GlobalVariable>();
        Localizer localizer = Host.Services.GetRequiredService<Localizer>();

        //初始化全局变量
        GlobalData.Init();
        //初始化语言
        string filePath = "avares://DorbeTix/Assets/Languages/language.xml";
        // The null-forgiving operator only silences the compiler. A null result is still handled
        // by the check below.
        LanguageTypeRoot languageType = Host.Services.GetRequiredService<XmlDataService>().Deserialize<LanguageTypeRoot>(new System.Uri(filePath))!;
        if (languageType != null)
        {
            // If LanguageTypePropertys is null, the null-conditional call skips the add and the
            // list stays null.
            globalVariable.LanguageTypePropertys?.AddRange(languageType.Propertys!);
            // Looks for the entry whose Name equals the configured language. The result is null if
            // there is no match or the list is null.
            globalVariable.LanguageTypeDefault = globalVariable.LanguageTypePropertys?.FirstOrDefault(w => w.Name == GlobalData.AppConfig.Language);
            // Falls back to the raw configured name when no entry matched. For example, a
            // configured "en" with no "en" entry still loads "en".
            localizer.LoadLanguage(globalVariable.LanguageTypeDefault?.Name ?? GlobalData.AppConfig.Language);
        }
        // Runs after the language is loaded, so the Localizer already holds its language when the
        // App's XAML is parsed.
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // This is the classic desktop lifetime. The window is built directly here, while its view
        // model comes from the container.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
        {
            desktopLifetime.MainWindow = new MainWindow()
            {
                DataContext = Host.Services.GetRequiredService<MainViewModel>(),
            };
        }
        else if (ApplicationLifetime is ISingleViewApplicationLifetime singleViewLifetime)
        {
            // The single-view lifetime is used on mobile or browser hosts. If the lifetime is
            // neither kind, no root view is set.
            singleViewLifetime.MainView = new MainView
            {
                DataContext = Host.Services.GetRequiredService<MainViewModel>(),
            };
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Only calls the base implementation and registers nothing of its own.
    /// </summary>
    public override void RegisterServices()
    {
        base.RegisterServices();
    }
}
