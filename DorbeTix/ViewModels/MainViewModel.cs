/*
 * Builds the main window's state from several services. The constructor registers handlers for
 * view switches, prompts and sign-in requests, selects the default printer, and sorts the fetched
 * model list into two lookup tables shared through GlobalData.AppConfig. Tab building, the version
 * check and automatic sign-in then start as unawaited background tasks, so they can finish in any
 * order after the constructor returns. Sign-in signs a field map, posts it, and on success fills
 * the static SignInPublic fields that LogIn and UserName read and that LogOut clears.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.Logs;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Forms;
using DorbeTix.ViewModels.MessageBox;
using DorbeTix.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace DorbeTix.ViewModels;

public partial class MainViewModel : ViewModelBase
{
    private readonly PublicHelper _publicHelper;
    private ObservableCollection<Controls.TabItemViewModel>? _topTabItems;
    public ObservableCollection<Controls.TabItemViewModel>? TopTabItems
    {
        get => _topTabItems;
        set => SetProperty(ref _topTabItems, value);
    }
    private ObservableCollection<Controls.TabItemViewModel>? _bottomTabItems;
    public ObservableCollection<Controls.TabItemViewModel>? BottomTabItems
    {
        get => _bottomTabItems;
        set => SetProperty(ref _bottomTabItems, value);
    }
    /// <summary>
    /// Get-only, so the view binds it once; it is assigned in the constructor only after the
    /// tab-building task has started.
    /// </summary>
    public System.Windows.Input.ICommand SelectTabCommand { get; }
    private GlobalVariable _globalVariable;
    private IGlobalEvent _globalEvent;
    private PostRequest _postRequest;
    private HttpDown _httpDown;
    /// <summary>
    /// Maps each model name to its data, for entries whose system_name is exactly "Windows". It is
    /// filled only in the constructor and then handed to GlobalData.AppConfig.DicModelInfo.
    /// </summary>
    Dictionary<string, Helpers.PostRequest.Data> DicModelInfo = new Dictionary<string, Helpers.PostRequest.Data>();
    /// <summary>
    /// Keyed the same way, for entries whose system_name contains "Seagull". The same model name
    /// can appear in both tables, each pointing at a different item.
    /// </summary>
    Dictionary<string, Helpers.PostRequest.Data> DicModelInfoSeagull = new Dictionary<string, Helpers.PostRequest.Data>();
    /// <summary>
    /// Every dependency comes in through injection and is stored before the event bindings and the
    /// startup work below use it.
    /// </summary>
    public MainViewModel(
        GlobalVariable globalVariable, PostRequest postRequest, LogHelper logHelper, HttpDown httpDown,
        IGlobalEvent globalEvent, PrinterHelper printerHelper, SigninViewModel signinViewModel, RemoteInstallServiceViewModel remoteInstallServiceViewModel,
        PublicHelper publicHelper, UsbDeviceWatcher usbDeviceWatcher,PromptViewModel promptViewModel,SignInLanguageAdmin signInLanguageAdmin,SignInPublic signInPublic)
    {
        _globalVariable = globalVariable;
        _postRequest = postRequest;
        _httpDown = httpDown;
        _logHelper = logHelper;
        _globalEvent = globalEvent;
        _printerHelper = printerHelper;
        _publicHelper = publicHelper;
        _usbDeviceWatcher = usbDeviceWatcher;
        SigninViewModel = signinViewModel;
        RemoteViewModel = remoteInstallServiceViewModel;
        PromptContent = promptViewModel;
        // Path.Combine with an empty first part leaves "Logs/Main" unchanged, so logs go to a
        // folder relative to the current working directory.
        _logHelper.Init(Path.Combine("", "Logs/Main"), "MainViewModel", ".log");

        //绑定视图切换事件
        _globalEvent.Bind_ViewSwitchCalk(ShowView, true);
        //绑定提示切换事件
        _globalEvent.Bind_PromptSwitchCalk(ShowPrompt, true);
        // 绑定登录请求 
        _globalEvent.Bind_SigninCalk(LogIn, true);

        _printerHelper.DefaultPrinter();

        // 获取型号线程
        var modelinfo = _postRequest.GetModelInfo();
        // When the fetch fails, a tip is shown but both tables are still published below, so
        // readers of AppConfig see empty dictionaries rather than null.
        if (modelinfo != null)
        {
            foreach (var item in modelinfo)
            {
                // One key can list several model names joined by "、", and each name gets its own
                // entry pointing at the same Data. For example, a key "A、B" whose system_name is
                // "Windows" adds both A and B to DicModelInfo.
                var modelNames = item.Key.Split("、");
                for (int i = 0; i < modelNames.Length; i++)
                {
                    var modelName = modelNames[i];
                    // The Any check stops Add from throwing on a repeated name, so the first item
                    // seen for a name keeps the slot and later duplicates are skipped.
                    if (!DicModelInfo.Any(r => r.Key == modelName) && item.Value.system_name == "Windows")
                        DicModelInfo.Add(modelName, item.Value);
                    if (!DicModelInfoSeagull.Any(r => r.Key == modelName) && item.Value.system_name.Contains("Seagull"))
                        DicModelInfoSeagull.Add(modelName, item.Value);
                }
            }
        }
        else
            _publicHelper.Tipsshow(StringEx.GetLanguage("Resource_Fetch_Failed", _globalVariable));
        // These tables are only written here, at construction, so they never pick up a later model
        // fetch.
        GlobalData.AppConfig.DicModelInfo = DicModelInfo;
        GlobalData.AppConfig.DicModelInfoSeagull = DicModelInfoSeagull;

        // Runs on a pool thread without being awaited. Any exception from InitTabItem stays inside
        // the discarded task, and the constructor does not wait for the tabs to exist.
        _ = Task.Run(async () =>
        {
            await InitTabItem();
        });

        SelectTabCommand = new RelayCommand<Controls.TabItemViewModel>(OnSelectTab);

        // The version check and the automatic sign-in also run unawaited, with no order between
        // them or the tab build.
        _ = Task.Run(async () =>
        {
            await VersionUpdate();
        });
        _ = Task.Run(async () =>
        {
            await AutoLogin(signInLanguageAdmin, signInPublic);
        });
    }

    /// <summary>
    /// 版本更新
    /// </summary>
    private async Task VersionUpdate()
    {
        // Every failure in the check or the view switch is swallowed, so a failed update check
        // never disturbs startup.
        try
        {
            // The prompt appears only when all three conditions hold: RenewI returns true,
            // Update.CheckUpdate accepts the server version, and the server asks for a popup. The
            // && chain stops at the first false result, so the later calls are skipped.
            if (_postRequest.RenewI(out string version, out string url, out string Msg, out bool ShowPopup) && Update.CheckUpdate(version, out string version_name) && ShowPopup)
            {
                GlobalData.AppConfig.Versionserver = version;
                GlobalData.AppConfig.urlserver = url;
                GlobalData.AppConfig.Msgserver = Msg;
                await Task.Delay(100);
                // The update prompt is resolved from the container and sent to the view-switch
                // event under the name "AutoInstallViewModel". ShowView in this class does nothing
                // for that name.
                var VersionUpdateViewModel = App.Host!.Services.GetRequiredService<VersionUpdatePromptViewModel>();
                await _globalEvent.Exec_ViewSwitch(VersionUpdateViewModel, "AutoInstallViewModel");
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// 自动登录
    /// </summary>
    private async Task AutoLogin(SignInLanguageAdmin _signInLanguageAdmin, SignInPublic _signInPublic)
    {
        // Stored credentials and the auto-login flag are read through SignInLanguageAdmin from
        // elements under AccountPassword in this file.
        var admin = "AccountPassword.xml";
        // Automatic sign-in runs only when the stored flag parses as boolean true. A missing value
        // or the empty default fails TryParse, so nothing happens.
        if (bool.TryParse(_signInLanguageAdmin.Read(admin, "/AccountPassword/AutomaticLogon", ""), out var automaticLogon) && automaticLogon)
        {
            var PhoneNumber = _signInLanguageAdmin.Read(admin, "/AccountPassword/Account", "");
            var Password = _signInLanguageAdmin.Read(admin, "/AccountPassword/Password", "");
            // Stored credentials take the same path as a manual sign-in, including all its
            // validation and messages.
            await SignIn(PhoneNumber, Password, _signInPublic);
        }
    }

    /// <summary>
    /// 登陆请求
    /// </summary>
    public async Task SignIn(string TxtPhoneNumber, string Password, SignInPublic _signInPublic)
    {

        try
        {
            // The emptiness test runs before spaces are removed, so an all-space password passes
            // here and is caught by the length check later.
            if (!string.IsNullOrEmpty(TxtPhoneNumber) && !string.IsNullOrEmpty(Password))
            {
                // The account is classified after spaces are removed. Input that is neither an
                // email nor a phone number falls through both branches and shows no message.
                if (Helpers.SignInPublic.IsEmail(TxtPhoneNumber?.Replace(" ", "")))//判断是不是邮箱登录
                {
                    // accountType "2" marks an email login, and the phone branch below uses "1".
                    // The phone field is sent empty here.
                    SignInStruct.SignInEmail data = new SignInStruct.SignInEmail
                    {
                        phone = "",
                        signature = "",
                        requestType = "User",
                        fun = "newLogin",
                        appId = SignInStruct.appId,
                        email = TxtPhoneNumber.Replace(" ", ""),
                        accountType = "2",
                        password = Password.Replace(" ", "")
                    };
                    // Length is counted after spaces are removed. For example, "abc 12" becomes
                    // "abc12", which is 5 characters, so it is rejected with a tip.
                    if (data.password.Length < 6 || data.password.Length > 16)
                    {
                        _publicHelper.Tipsshow(StringEx.GetLanguage("PasswordLengthInvalid", _globalVariable));
                        return;
                    }
                    // These ServicePointManager settings are process-wide, so they also apply to
                    // every later request made through WebClient.
                    System.Net.ServicePointManager.Expect100Continue = true;
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // The timestamp is set before the map is built so that it is part of the
                    // signed content.
                    data.timestamp = SignInPublic.GettimeStamp(DateTime.Now);
                    // The SortedDictionary orders keys with the default string comparer, so the
                    // signed text does not depend on the order in which the fields are declared.
                    System.Collections.Generic.IDictionary<string, string> sortedMap = new System.Collections.Generic.SortedDictionary<string, string>();
                    var dataType = data.GetType();
                    // Each public field is signed under its own name, except signature, whose slot
                    // carries appKey instead. As a result, appKey is part of the hash but never
                    // part of the posted form.
                    foreach (var field in dataType.GetFields())
                    {
                        if (field.Name == "signature")
                            sortedMap.Add("appKey", SignInStruct.appKey);
                        else
                            sortedMap.Add(field.Name, field.GetValue(data).ToString());
                    }

                    // The signature is stored back into the same object before the second loop
                    // reads the fields, so the posted form carries it.
                    data.signature = Helpers.SignInPublic.SHA(Helpers.SignInPublic.GetSignContent(sortedMap));
                    NameValueCollection nv = new NameValueCollection();
                    // The form holds every public field, including the new signature, under the
                    // field's own name.
                    foreach (var field in dataType.GetFields())
                    {
                        nv.Add(field.Name, field.GetValue(data).ToString());
                    }
                    // The language header comes from the default-language mapping. UploadValues
                    // sends a form-encoded POST and blocks until the reply arrives, and network
                    // errors go to the catch below.
                    byte[] ret = new WebClient()
                    {
                        Headers = { { "language", Helpers.SignInLanguageAdmin.LanguageMappingTable(Helpers.SignInLanguageAdmin._DefaultLanguage) } }
                    }.UploadValues(Helpers.SignInPublic.GeturlRegister, "POST", nv);
                    // The reply is decoded as UTF-8 JSON, and success means the Success string
                    // equals "true" in any letter case.
                    SignInJson.RegistrationReturn1 s = Newtonsoft.Json.JsonConvert.DeserializeObject<SignInJson.RegistrationReturn1>(Encoding.UTF8.GetString(ret));
                    if (s.Success.ToLower() == "true")
                    {
                        // These statics are shared across the app: LogIn tests userId, UserName
                        // reads userName, and LogOut clears them.
                        Helpers.SignInPublic.userId = s.data.userid;
                        Helpers.SignInPublic.head_pic = s.data.head_pic;
                        Helpers.SignInPublic.token = s.data.token;
                        Helpers.SignInPublic.phone = s.data.phone;
                        Helpers.SignInPublic.email = s.data.email;
                        Helpers.SignInPublic.userName = s.data.username;
                        SignInStruct.accountNumber = data.email;
                        SignInPublic.IsLogin = true;
                        // The switch task is not awaited. With ShowView bound as the handler, the
                        // name "MainViewModel" refreshes UserName and replaces SigninContent with
                        // null, which closes the sign-in overlay. Exec_SigninCheck then notifies
                        // the other subscribers.
                        _ = _globalEvent.Exec_ViewSwitch(null, "MainViewModel");
                        _globalEvent.Exec_SigninCheck();
                    }
                    else
                    {
                        // A failed email login clears the stored account number; the failure path
                        // in the phone branch leaves it unchanged.
                        SignInStruct.accountNumber = string.Empty;
                        _publicHelper.Tipsshow(s.Reason);
                    }
                }
                else if (_signInPublic.IsPhoneNumber(TxtPhoneNumber.Replace(" ", "")))//判断是不是手机号登录
                {
                    // Builds the same signed form as the email branch, but with the phone number
                    // as the account and accountType "1".
                    Helpers.SignInStruct.SignIn Datas = new Helpers.SignInStruct.SignIn();
                    Datas.phone = TxtPhoneNumber.Replace(" ", "");
                    Datas.signature = "";
                    Datas.requestType = "User";
                    Datas.fun = "newLogin";
                    Datas.appId = Helpers.SignInStruct.appId;
                    Datas.accountType = "1";
                    Datas.password = Password.Replace(" ", "");
                    // Unlike the email branch, a password of the wrong length returns here without
                    // showing a tip.
                    if (Datas.password.Length < 6 || Datas.password.Length > 16)
                        return;
                    Datas.timestamp = Helpers.SignInPublic.GettimeStamp(DateTime.Now);
                    System.Collections.Generic.IDictionary<string, string> sortedMap = new System.Collections.Generic.SortedDictionary<string, string>();
                    var dataType = Datas.GetType();
                    foreach (var field in dataType.GetFields())
                    {
                        if (field.Name == "signature")
                            sortedMap.Add("appKey", Helpers.SignInStruct.appKey);
                        else
                            sortedMap.Add(field.Name, field.GetValue(Datas).ToString());
                    }
                    Datas.signature = Helpers.SignInPublic.SHA(Helpers.SignInPublic.GetSignContent(sortedMap));
                    NameValueCollection nv = new NameValueCollection();
                    foreach (var field in dataType.GetFields())
                    {
                        nv.Add(field.Name, field.GetValue(Datas).ToString());
                    }
                    // The ServicePointManager settings below are applied after the client is
                    // created but before the upload, so they still govern this request.
                    WebClient wb = new WebClient();
                    System.Net.ServicePointManager.Expect100Continue = true;
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    wb.Headers.Add("language", Helpers.SignInLanguageAdmin.LanguageMappingTable(Helpers.SignInLanguageAdmin._DefaultLanguage));
                    byte[] ret = wb.UploadValues(Helpers.SignInPublic.GeturlRegister, "POST", nv);
                    Helpers.SignInJson.RegistrationReturn1 s = Newtonsoft.Json.JsonConvert.DeserializeObject<Helpers.SignInJson.RegistrationReturn1>(Encoding.UTF8.GetString(ret));
                    if (s.Success.ToLower() == "true")
                    {
                        Helpers.SignInPublic.userId = s.data.userid;
                        Helpers.SignInPublic.head_pic = s.data.head_pic;
                        Helpers.SignInPublic.token = s.data.token;
                        Helpers.SignInPublic.phone = s.data.phone;
                        Helpers.SignInPublic.email = s.data.email;
                        Helpers.SignInPublic.userName = s.data.username;
                        // Records the cleaned phone number as the signed-in account.
                        Helpers.SignInStruct.accountNumber = Datas.phone;
                        SignInPublic.IsLogin = true;
                        _ = _globalEvent.Exec_ViewSwitch(null, "MainViewModel");
                        _globalEvent.Exec_SigninCheck();
                    }
                    else
                    {
                        _publicHelper.Tipsshow(s.Reason);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Logs the message with a local timestamp, using the name LogInViewModel.
            _logHelper.WriteDebug(nameof(LogInViewModel), "SignIn:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // IShttp decides whether the user sees the error. When it is false, the failure is
            // only logged and the flag becomes true. For example, the first failure with IShttp
            // false shows nothing, and the next failure shows a tip.
            if (Helpers.SignInPublic.IShttp)
            {
                // These three connection messages are all shown as one localized network error;
                // any other exception text is shown as it is.
                if (ex.Message.Contains("The remote name could not be resolved") || ex.Message.Contains("Unable to connect to the remote server") || ex.Message.Contains("The underlying connection was closed"))
                    _publicHelper.Tipsshow(StringEx.GetLanguage("Network_Connection_Error", _globalVariable));
                else
                    _publicHelper.Tipsshow(ex.Message);
            }
            else
                Helpers.SignInPublic.IShttp = true;
        }
    }

    /// <summary>
    /// Set by LogIn to open the sign-in view; ShowView replaces it when the main view is requested.
    /// </summary>
    private ViewModelBase? _signinContent;
    public ViewModelBase? SigninContent
    {
        get => _signinContent;
        set => SetProperty(ref _signinContent, value);
    }
    private PromptViewModel? _promptContent;
    public PromptViewModel? PromptContent
    {
        get => _promptContent;
        set => SetProperty(ref _promptContent, value);
    }
    /// <summary>
    /// Toggled between RemoteViewModel and null by Remote.
    /// </summary>
    private ViewModelBase? _remoteContent;
    public ViewModelBase? RemoteContent
    {
        get => _remoteContent;
        set => SetProperty(ref _remoteContent, value);
    }
    [RelayCommand]
    private async Task Remote()
    {
        await Task.Delay(1);
        if (RemoteContent is null)
        {
            HasRemoteContent = true;
            RemoteViewModel.InitBinding();
            RemoteContent = RemoteViewModel;
        }
        else
        {
            RemoteContent = null;
            HasRemoteContent = false;
        }
    }
    [RelayCommand]
    private async Task LogIn()
    {
        await Task.Delay(1);
        // An empty userId means no one is signed in, so the sign-in view opens; otherwise the user
        // popup opens instead.
        if (Helpers.SignInPublic.userId == "")
        {
            SigninViewModel.InitBinding();
            SigninContent = SigninViewModel;
        }
        else
            IsUserPopupOpen = true;
    }
    [RelayCommand]
    public void LogOut()
    {
        SignInPublic.userId = "";
        SignInPublic.userName = "";
        SignInPublic.token = null;
        SignInPublic.IsLogin = false;
        AuthorizeHelper.AuthorizeStatus = null;
        IsUserPopupOpen = false;
        OnPropertyChanged(nameof(UserName));
        _globalEvent.Exec_SigninCheck();
    }
    /// <summary>
    /// 用户登录弹窗
    /// </summary>
    private bool _isUserPopupOpen;
    /// <summary>
    /// Opened by LogIn when a user is signed in, and closed by LogOut.
    /// </summary>
    public bool IsUserPopupOpen
    {
        get => _isUserPopupOpen;
        set => SetProperty(ref _isUserPopupOpen, value);
    }
    private SigninViewModel? _signinViewModel;
    /// <summary>
    /// Assigned in the constructor from injection, so it holds a value even though the backing
    /// field is declared nullable.
    /// </summary>
    public SigninViewModel SigninViewModel
    {
        get => _signinViewModel;
        set => SetProperty(ref _signinViewModel, value); 
    }
    private RemoteInstallServiceViewModel? _remoteViewModel;
    /// <summary>
    /// Injected in the constructor; Remote shows this same instance each time.
    /// </summary>
    public RemoteInstallServiceViewModel RemoteViewModel
    {
        get => _remoteViewModel;
        set => SetProperty(ref _remoteViewModel, value);
    }
    /// <summary>
    /// Rebuilds both tab lists on every call. Old collections are cleared, then replaced, which
    /// raises change notifications. Each tab's view model then starts its own InitTabItem, and the
    /// first top tab is selected only when nothing is shown yet. Headers are localized at build
    /// time, so a rebuild picks up the current language.
    /// </summary>
    public override async Task InitTabItem()
    {
        await Task.Delay(1);
        // 初始化 TabItems
        TopTabItems?.Clear();
        // Content for each tab is resolved from the container. The After_Sales tab is visible only
        // when AppConfig.Language is "zh-CN".
        TopTabItems = new ObservableCollection<Controls.TabItemViewModel>
            {
                new TabItemViewModel
                {
                    Header = StringEx.GetLanguage("Auto_Install_Driver",_globalVariable),
                    Icon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/auto_install.png"))),
                    ActiveIcon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/auto_install_active.png"))),
                    Content = App.Host!.Services.GetRequiredService<AutoInstallViewModel>()
                },
                new TabItemViewModel
                {
                    Header = StringEx.GetLanguage("Firmware_Upgrade",_globalVariable),
                    Icon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/firmware_upgrades.png"))),
                    ActiveIcon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/firmware_upgrades_active.png"))),
                    Content = App.Host!.Services.GetRequiredService<FirmwareUpgradeViewModel>()
                },
                new TabItemViewModel
                {
                    Header = StringEx.GetLanguage("Print_Diagnosis",_globalVariable),
                    Icon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/print_diagnostics.png"))),
                    ActiveIcon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/print_diagnostics_active.png"))),
                    Content = App.Host!.Services.GetRequiredService<PrintDiagnosisViewModel>()
                },
                new TabItemViewModel
                {
                    Header = StringEx.GetLanguage("Renvoro_Label",_globalVariable),
                    Icon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/renvoro_code_tags.png"))),
                    ActiveIcon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/renvoro_code_tags_active.png"))),
                    Content = App.Host!.Services.GetRequiredService<RenvoroLabelViewModel>()
                },
                new TabItemViewModel
                {
                    Header = StringEx.GetLanguage("SDK_Integration",_globalVariable),
                    Icon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/hand_install.png"))),
                    ActiveIcon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/hand_install_active.png"))),
                    Content = App.Host!.Services.GetRequiredService<SDKDownViewModel>()
                },
                new TabItemViewModel
                {
                    Header = StringEx.GetLanguage("After_Sales_Maintenance",_globalVariable),
                    Icon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/after-sales_maintenance.png"))),
                    ActiveIcon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/after-sales_maintenance_active.png"))),
                    Content = App.Host!.Services.GetRequiredService<AfterSalesViewModel>(),
                    IsVisible = GlobalData.AppConfig.Language == "zh-CN"
                },
            };
        // Order matters here: OnSelectTab treats the item at index 1 as an external link, not as a
        // content tab.
        BottomTabItems?.Clear();
        BottomTabItems = new ObservableCollection<Controls.TabItemViewModel>
            {
                new TabItemViewModel
                {
                    Header = StringEx.GetLanguage("Feedback",_globalVariable),
                    Icon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/feedback.png"))),
                    ActiveIcon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/feedback_active.png"))),
                    Content = App.Host!.Services.GetRequiredService<FeedbackViewModel>()
                },
                new TabItemViewModel
                {
                    Header = StringEx.GetLanguage("Toolbox",_globalVariable),
                    Icon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/toolbox.png"))),
                    ActiveIcon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/toolbox_active.png"))),
                    Content = App.Host!.Services.GetRequiredService<ToolboxViewModel>()
                },
                new TabItemViewModel
                {
                    Header = StringEx.GetLanguage("About_Us",_globalVariable),
                    Icon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/about_us.png"))),
                    ActiveIcon = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/about_us_active.png"))),
                    Content = App.Host!.Services.GetRequiredService<AboutUsViewModel>()
                }
            };

        // The child InitTabItem calls are not awaited, so each one runs on its own while this
        // method continues.
        foreach (var tabItem in TopTabItems)
        {
            if (tabItem.Content is ViewModelBase viewModel)
            {
                viewModel.InitTabItem();
            }
        }
        foreach (var tabItem in BottomTabItems)
        {
            if (tabItem.Content is ViewModelBase viewModel)
            {
                viewModel.InitTabItem();
            }
        }
        SigninViewModel.InitTabItem();
        // Only a build with nothing shown yet selects the first tab. Later rebuilds keep
        // CurrentContent, and none of the new items is marked selected.
        if (TopTabItems.Count > 0 && BottomTabItems.Count > 0 && CurrentContent is null)
        {
            TopTabItems[0].IsSelected = true;
            CurrentContent = TopTabItems[0].Content;
        }
        // Raised here because UserName is computed and has no setter.
        OnPropertyChanged(nameof(UserName));
    }
    /// <summary>
    /// Acts only when the requested name is "MainViewModel"; every other name is ignored.
    /// InitBinding runs on the outgoing sign-in content before it is replaced, so that content is
    /// re-bound before it is dropped.
    /// </summary>
    public Task ShowView(ViewModelBase? viewModelBase, string? viewModelName)
    {
        if (viewModelName == nameof(MainViewModel))
        {
            NativeMethods.SimulateFocusReset();
            OnPropertyChanged(nameof(UserName));
            SigninContent?.InitBinding();
            SigninContent = viewModelBase;
        }
        return Task.CompletedTask;
    }

    [RelayCommand]
    public void BottomTabItemClick(string webUrl)
    {
        if (string.IsNullOrWhiteSpace(webUrl)) return;
        try
        {
            Process.Start(new ProcessStartInfo(webUrl) { UseShellExecute = true });
        }
        catch (Exception e)
        {
            _logHelper.WriteError(nameof(MainViewModel), e);
        }
    }

    /// <summary>
    /// Ignores a null tab, a tab with no content, or a missing bottom list. Otherwise it shows the
    /// tab's content and function button, and calls InitBinding on every selection, not just the
    /// first.
    /// </summary>
    public override void OnSelectTab(Controls.TabItemViewModel? tabItem)
    {
        if (tabItem is null || tabItem.Content is null || BottomTabItems is null) return;
        NativeMethods.SimulateFocusReset();
        // This compares references, so only the item at index 1 of the current bottom list
        // matches; an item from an earlier build does not.
        if (tabItem == BottomTabItems[1])
        {
            Process.Start(new ProcessStartInfo("https://faq.example/outerExternalLink/") { UseShellExecute = true });
            return;
        }
        CurrentContent = tabItem.Content;
        CurrentFunctionButton = tabItem.FunctionButton;
        CurrentContent.InitBinding();
    }
    /// <summary>
    /// Assigned in the constructor, and used for logging here and in SignIn.
    /// </summary>
    private readonly LogHelper _logHelper;
    private bool hasPromptContent;
    private readonly UsbDeviceWatcher _usbDeviceWatcher;
    private readonly PrinterHelper _printerHelper;

    /// <summary>
    /// 关闭窗体
    /// </summary>
    [RelayCommand]
    private async Task CloseWindowClick()
    {
        await Task.Delay(1);
        try
        {
            _usbDeviceWatcher.Dispose();
            var processes = Process.GetProcessesByName("汉印管家");
            var processes2 = Process.GetProcessesByName("DorbeTix");
            // If this process runs under the second name, it is already in that list, so it may
            // end there before reaching its own entry.
            foreach (var process in processes.Concat(processes2).Append(Process.GetCurrentProcess()).ToArray())
            {
                // A copy that has exited or refuses is logged and passed over, so this process,
                // last in the list, still ends.
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    _logHelper.WriteError(nameof(MainViewModel), ex);
                }
            }
        }
        catch (Exception ex)
        {
            _logHelper.WriteError(nameof(MainViewModel), ex);
        }
    }
    /// <summary>
    /// show sets HasPromptContent. The message is assigned on every call, including when the prompt
    /// is being hidden.
    /// </summary>
    public Task ShowPrompt(bool show, string? message)
    {
        NativeMethods.SimulateFocusReset();
        PromptContent?.InitBinding();
        PromptContent.Message = message;
        HasPromptContent = show;
        return Task.CompletedTask;
    }
    private bool _hasSigninContent;
    public bool HasSigninContent
    {
        get => _hasSigninContent;
        set => SetProperty(ref _hasSigninContent, value);
    }
    private bool _hasRemoteContent;
    public bool HasRemoteContent
    {
        get => _hasRemoteContent;
        set => SetProperty(ref _hasRemoteContent, value);
    }

    /// <summary>
    /// Only ShowPrompt changes it.
    /// </summary>
    public bool HasPromptContent
    {
        get => hasPromptContent;
        set => SetProperty(ref hasPromptContent, value);
    }

    /// <summary>
    /// 用户名显示
    /// </summary>
    public string UserName
    {
        // Computed on each read and has no setter, so code that changes SignInPublic.userName must
        // raise UserName itself. An empty name shows the localized Not_Logged_In text.
        get
        {
            if (Helpers.SignInPublic.userName == "")
                return StringEx.GetLanguage("Not_Logged_In", _globalVariable);
            else
                return Helpers.SignInPublic.userName;
        }
    }
}
