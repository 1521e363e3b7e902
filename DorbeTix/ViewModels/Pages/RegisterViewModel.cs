/*
 * Drives the account registration page, where the account field takes either an email address or a
 * phone number. It can request a verification code and submit the registration, and both go to the
 * same endpoint. InitBinding resets the form, picks the request language and builds the three
 * request objects, so it must run before either command. Each request sets a timestamp and signs
 * its public fields, with the app key in place of the signature, through a sorted dictionary. It
 * then posts every field as form data. A successful code request starts a 60-second countdown
 * thread that disables the button, and a successful registration returns to the login page.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Logs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using static DorbeTix.Helpers.SignInStruct;
using Thread = System.Threading.Thread;
namespace DorbeTix.ViewModels.Pages;

public partial class RegisterViewModel : ViewModelBase
{
    /// <summary>
    /// Request templates built in InitBinding: the email and phone verification-code requests and
    /// the registration request. The commands fill in the account, timestamp and signature before
    /// each send.
    /// </summary>
    private SignInStruct.MailboxVerification verificationCodeEmail;
    private SignInStruct.VerificationCode verificationCodePhone;
    private SignInStruct.Register register;

     /// <summary>
     /// Services received through the constructor: logging, shared settings such as the current
     /// language, account-format checks, the global event used to go back to login, and the tip
     /// popup.
     /// </summary>
     private readonly LogHelper _logHelper;
    private readonly GlobalVariable _globalVariable;
    private readonly SignInPublic _signInPublic;
    private readonly IGlobalEvent _globalEvent;
    private readonly PublicHelper _publicHelper;

    private string _getVerificationCodeButtonText;
    private string _txtPhoneNumber;
    private string _password;
    private string _confirmPassword;
    private string _verificationCode;
    private bool _isPasswordVisible;
    private bool _isConfirmPasswordVisible;

    /// <summary>
    /// Backing field for IsGetVerificationCodeButtonEnabled. It starts true, Timer sets it false
    /// for the countdown, and GetVerificationCode does nothing while it is false.
    /// </summary>
    private bool GetVerificationCodeButtonEnabled= true;


    public string GetVerificationCodeButtonText
    {
        get => _getVerificationCodeButtonText;
        set => SetProperty(ref _getVerificationCodeButtonText, value);
    }

    public bool IsGetVerificationCodeButtonEnabled
    {
        get => GetVerificationCodeButtonEnabled;
        set => SetProperty(ref GetVerificationCodeButtonEnabled, value);
    }

    public string TxtPhoneNumber
    {
        get => _txtPhoneNumber;
        set => SetProperty(ref _txtPhoneNumber, value);
    }

    /// <summary>
    /// Besides updating the bound value, this setter writes the text into the registration request,
    /// so the request is current without an extra copy step.
    /// </summary>
    public string Password
    {
        get => _password;
        set
        {
            SetProperty(ref _password, value);
            register.password = value;
        }
    }

    public string ConfirmPassword
    {
        get => _confirmPassword;
        set
        {
            SetProperty(ref _confirmPassword, value);
            register.password = value;
        }
    }

    /// <summary>
    /// The setter mirrors the code into the registration request, and Register assigns it again
    /// just before signing.
    /// </summary>
    public string VerificationCode
    {
        get => _verificationCode;
        set
        {
            SetProperty(ref _verificationCode, value);
            register.code = value;
        }
    }

    public bool IsPasswordVisible
    {
        get => _isPasswordVisible;
        set => SetProperty(ref _isPasswordVisible, value);
    }

    public bool IsConfirmPasswordVisible
    {
        get => _isConfirmPasswordVisible;
        set => SetProperty(ref _isConfirmPasswordVisible, value);
    }

    public RegisterViewModel(GlobalVariable globalVariable,SignInPublic signInPublic, LogHelper logHelper,IGlobalEvent globalEvent,PublicHelper publicHelper)
    {
        _globalVariable = globalVariable;
        _signInPublic = signInPublic;
        _logHelper = logHelper;
        _globalEvent = globalEvent;
        _publicHelper = publicHelper;
        // Points the logger at the Logs/Register folder, a RegisterViewModel name and the .log
        // extension.
        _logHelper.Init(Path.Combine("", "Logs/Register"), "RegisterViewModel", ".log");
    }

    public override void InitBinding()
    {
        base.InitBinding();

        // Clears the form each time the page is bound, so values from a previous visit do not
        // carry over.
        TxtPhoneNumber="";
        VerificationCode ="";
        Password ="";
        ConfirmPassword="";

        // Maps the app culture to the short code used by SignInLanguageAdmin, for example "en-US"
        // becomes "en". Any unlisted culture falls back to "zh". The value is static and is later
        // turned into the language header of every request.
        switch (_globalVariable.CurrentLanguage)
        {
            case "zh-CN":
                SignInLanguageAdmin._DefaultLanguage = "zh";
                break;
            case "en-US":
                SignInLanguageAdmin._DefaultLanguage = "en";
                break;
            case "zh-TW":
                SignInLanguageAdmin._DefaultLanguage = "zh-TW";
                break;
            case "ru-RU":
                SignInLanguageAdmin._DefaultLanguage = "ru";
                break;
            case "ko-KR":
                SignInLanguageAdmin._DefaultLanguage = "ko";
                break;
            case "es-ES":
                SignInLanguageAdmin._DefaultLanguage = "es";
                break;
            default: SignInLanguageAdmin._DefaultLanguage = "zh"; break;
        }

        // Registration template. Email, phone, userName and accountType are overwritten in
        // Register from the account field. The fun value selects the server operation, because all
        // three requests share one URL.
        register = new()
        {
            signature = "",
            requestType = "User",
            fun = "newestRegister",
            appId = SignInStruct.appId,
            userName = "",
            userType = 1,
            password = "",
            phone = "",
            address = "",
            email = "",
            thirdType = "1",
            code = "",
            ip = "",
            head_pic = "",
            accountType = 2,
            province = "",
            city = "",
            trade = "",
            customTrade = "",
            source = 4
        };

        // Email code request. event_ is a field name because event is a C# keyword, and both loops
        // below send it as "event".
        verificationCodeEmail = new()
        {
            signature = "",
            requestType = "User",
            fun = "sendEmail",
            appId = SignInStruct.appId,
            event_ = 1
        };

        verificationCodePhone = new()
        {
            signature = "",
            requestType = "User",
            fun = "smsValidate",
            appId = SignInStruct.appId,
            smsType = "1"
        };

        // 设置按钮的初始文本
        GetVerificationCodeButtonText = "Get_Verification_Code".GetLanguage(_globalVariable);
    }

    /// <summary>
    /// Does nothing, and shows no tip, while the countdown keeps the button disabled.
    /// </summary>
    [RelayCommand]
    public async Task GetVerificationCode()
    {
        if (IsGetVerificationCodeButtonEnabled)
        {
            try
            {
                string returnJson = "";

                if (SignInPublic.IsEmail(TxtPhoneNumber?.Replace(" ", "") ?? ""))
                {
                    verificationCodeEmail.email = TxtPhoneNumber.Replace(" ", "");

                    using WebClient wc = new WebClient();
                    // These ServicePointManager settings are process-wide, so they apply to every
                    // later connection, not just this client.
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    wc.Headers.Add("language", SignInLanguageAdmin.LanguageMappingTable(SignInLanguageAdmin._DefaultLanguage));

                    // The timestamp is set before signing because it is one of the signed fields.
                    // Changing it after the signing below would make the signature stale.
                    verificationCodeEmail.timestamp = SignInPublic.GettimeStamp(DateTime.Now);
                    // Sorting by key makes the signed content independent of the order GetFields
                    // returns, which reflection does not guarantee.
                    IDictionary<string, string> dic = new SortedDictionary<string, string>();

                    foreach (var item in verificationCodeEmail.GetType().GetFields())
                    {
                        // The signature field is left out of what is hashed, and the app key goes
                        // in its place. The key therefore affects the hash but is never posted,
                        // since the post loop sends the signature field instead.
                        if (item.Name == "signature")
                        {
                            dic.Add("appKey", SignInStruct.appKey);
                            continue;
                        }
                        if (item.Name == "event_")
                        {
                            // Renames event_ to "event" so the signed name matches the posted name
                            // below.
                            dic.Add("event", item.GetValue(verificationCodeEmail).ToString());
                            continue;
                        }
                        // ToString is called on every field value, so a null field throws here and
                        // is handled by the catch below.
                        dic.Add(item.Name, item.GetValue(verificationCodeEmail).ToString());
                    }
                    verificationCodeEmail.signature = SignInPublic.SHA(SignInPublic.GetSignContent(dic));


                    // Built after signing, so it carries the fresh signature alongside the other
                    // fields.
                    NameValueCollection postData = new NameValueCollection();
                    foreach (var item in verificationCodeEmail.GetType().GetFields())
                    {
                        if (item.Name == "event_")
                        {
                            postData.Add("event", item.GetValue(verificationCodeEmail).ToString());
                            continue;
                        }
                        postData.Add(item.Name, item.GetValue(verificationCodeEmail).ToString());
                    }

                    // Sends the fields as a form-encoded POST and decodes the reply as UTF-8 JSON.
                    byte[] responseData = await wc.UploadValuesTaskAsync(SignInPublic.GeturlRegister, "POST", postData);
                    returnJson = Encoding.UTF8.GetString(responseData);
                }
                else if (_signInPublic.IsPhoneNumber(TxtPhoneNumber?.Replace(" ", "") ?? ""))
                {
                    // Same sign-and-post sequence as the email branch. The phone request has no
                    // event_ field, so no rename is needed.
                    verificationCodePhone.phone = TxtPhoneNumber?.Replace(" ", "")??"";

                    using WebClient wc = new WebClient();
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    wc.Headers.Add("language", SignInLanguageAdmin.LanguageMappingTable(SignInLanguageAdmin._DefaultLanguage));

                    verificationCodePhone.timestamp = SignInPublic.GettimeStamp(DateTime.Now);
                    IDictionary<string, string> dic = new SortedDictionary<string, string>();

                    foreach (var item in verificationCodePhone.GetType().GetFields())
                    {
                        if (item.Name == "signature")
                        {
                            dic.Add("appKey", SignInStruct.appKey);
                            continue;
                        }
                        dic.Add(item.Name, item.GetValue(verificationCodePhone).ToString());
                    }
                    verificationCodePhone.signature = SignInPublic.SHA(SignInPublic.GetSignContent(dic));

                    NameValueCollection postData = new NameValueCollection();
                    foreach (var item in verificationCodePhone.GetType().GetFields())
                    {
                        postData.Add(item.Name, item.GetValue(verificationCodePhone).ToString());
                    }
                    byte[] responseData = await wc.UploadValuesTaskAsync(SignInPublic.GeturlRegister, "POST", postData);
                    returnJson = Encoding.UTF8.GetString(responseData);
                }
                else
                {
                    // Input that is neither an email nor a phone number sends no request.
                    _publicHelper.Tipsshow("Please_Enter_Valid_Account".GetLanguage(_globalVariable));

                    return;
                }

                // Both branches share the reply handling. Success is compared as text,
                // case-insensitively, so "True" and "true" both count.
                SignInJson.RegistrationReturn signInJson = JsonConvert.DeserializeObject<SignInJson.RegistrationReturn>(returnJson);
                if (signInJson.Success.ToLower() == "true")
                {
                    // The countdown runs on its own thread because it sleeps for a minute. UI
                    // properties are changed only through Dispatcher.UIThread.
                    Thread thread = new Thread(Timer);
                    // Passes the countdown length as a boxed object, matching the
                    // ParameterizedThreadStart signature that Timer has.
                    thread.Start(60);
                }
                else
                {
                    _publicHelper.Tipsshow(signInJson.Reason);
                }
            }
            catch (Exception e)
            {
                _logHelper.WriteDebug("PostRequest", "GetVerificationCode:" + e.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // IShttp is a static flag. When it is false, the first failure sets it true and
                // calls the method again, so a second failure reaches the message branch instead
                // of retrying. Known connection-failure messages become a localized network error,
                // and any other message is shown as is.
                if (SignInPublic.IShttp)
                {
                    if ((e.Message.Contains("The remote name could not be resolved")) || (e.Message.Contains("Unable to connect to the remote server")) || (e.Message.Contains("The underlying connection was closed")))
                    {
                        _publicHelper.Tipsshow("Network_Connection_Error".GetLanguage(_globalVariable));
                    }
                    else
                    {
                        _publicHelper.Tipsshow(e.Message);
                    }
                }
                else
                {
                    SignInPublic.IShttp = true;
                    // Awaited, so the current call returns only after the retry completes.
                    await GetVerificationCode();
                }
            }
        }
    }

    /// <summary>
    /// Runs on a background thread. Invoke disables the button synchronously before the loop
    /// starts. With time 60 the loop decrements, posts the retry text and sleeps one second, 60
    /// times. The final Post then restores the label and re-enables the button after about a
    /// minute.
    /// </summary>
    private void Timer(object time)
    {
        try
        {
            var seconds = (int)time;
            Dispatcher.UIThread.Invoke(() => IsGetVerificationCodeButtonEnabled = false);
            while (seconds > 0)
            {
                seconds--;

                Dispatcher.UIThread.Post(() =>
                {
                    GetVerificationCodeButtonText = string.Format("Retry_After_Seconds".GetLanguage(_globalVariable), seconds.ToString());
                });

                Thread.Sleep(1000);
            }

            Dispatcher.UIThread.Post(() =>
            {
                GetVerificationCodeButtonText = "Get_Verification_Code".GetLanguage(_globalVariable);
                IsGetVerificationCodeButtonEnabled = true;
            });
        }
        catch (Exception e)
        {
            // Failures are only logged, because an exception escaping a raw thread would end the
            // process.
            _logHelper.WriteDebug("PostRequest", "Timer:" + e.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    [RelayCommand]
    public async Task Register()
    {
        try
        {
            // An email account sets accountType 2 and a phone account sets 1. The account text
            // also becomes userName, and the other contact field is cleared so only one is sent.
            if (SignInPublic.IsEmail(TxtPhoneNumber?.Replace(" ", "")))
            {
                register.email = TxtPhoneNumber.Replace(" ", "");
                register.phone = "";
                register.accountType = 2;
                register.userName = register.email;
            }
            else if (_signInPublic.IsPhoneNumber(TxtPhoneNumber.Replace(" ", "")))
            {
                register.phone = TxtPhoneNumber.Replace(" ", "");
                register.email = "";
                register.accountType = 1;
                register.userName = register.phone;
            }
            else
            {
                _publicHelper.Tipsshow("Please_Enter_Valid_Account".GetLanguage(_globalVariable));
                return;
            }
            // Stops before any network call when the two password fields differ.
            if (Password != ConfirmPassword)
            {
                _publicHelper.Tipsshow("PasswordsDiffer".GetLanguage(_globalVariable));
                return;
            }

            // Accepts 6 to 16 characters inclusive: "12345" is rejected, 16 characters pass and 17
            // are rejected.
            if (register.password.Length < 6|| register.password.Length > 16)
            {
                _publicHelper.Tipsshow("PasswordLengthInvalid".GetLanguage(_globalVariable));
                return;
            }

            // Only a blank code is rejected here, so whether the code is correct is left to the
            // server's reply.
            if (string.IsNullOrWhiteSpace(VerificationCode))
            {
                _publicHelper.Tipsshow("Verification_Code_Error".GetLanguage(_globalVariable));
                return;
            }
            register.code = VerificationCode;


            using WebClient wc = new WebClient();
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            wc.Headers.Add("language", SignInLanguageAdmin.LanguageMappingTable(SignInLanguageAdmin._DefaultLanguage));

            // The timestamp is set before signing because it is one of the signed fields.
            register.timestamp = SignInPublic.GettimeStamp(DateTime.Now);
            IDictionary<string, string> dic = new SortedDictionary<string, string>();

            // Same signing scheme as the code requests: the app key stands in for the signature,
            // and keys are sorted before hashing.
            foreach (var item in register.GetType().GetFields())
            {
                if (item.Name == "signature")
                {
                    dic.Add("appKey", SignInStruct.appKey);
                    continue;
                }
                dic.Add(item.Name, item.GetValue(register).ToString());
            }
            register.signature = SignInPublic.SHA(SignInPublic.GetSignContent(dic));

            NameValueCollection postData = new NameValueCollection();
            foreach (var item in register.GetType().GetFields())
            {
                postData.Add(item.Name, item.GetValue(register).ToString());
            }

            byte[] responseData = await wc.UploadValuesTaskAsync(SignInPublic.GeturlRegister, "POST", postData);//得到返回字符流  

            SignInJson.RegistrationReturn signInJson = JsonConvert.DeserializeObject<SignInJson.RegistrationReturn>(Encoding.UTF8.GetString(responseData));

            // The server's Reason is shown for both success and failure.
            _publicHelper.Tipsshow(signInJson.Reason);

            if (signInJson.Success.ToLower() == "true")
            {
                // Only on success does the global event take the user back to the login page.
                await _globalEvent.Exec_ReturnLogin();
            }

        }
        catch (Exception e)
        {
            _logHelper.WriteDebug("RegisterViewModel", "Register:" + e.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // Same single-retry rule on the static IShttp flag as in GetVerificationCode.
            if (SignInPublic.IShttp)
            {
                if ((e.Message.Contains("The remote name could not be resolved")) || (e.Message.Contains("Unable to connect to the remote server")) || (e.Message.Contains("The underlying connection was closed")))
                {
                    _publicHelper.Tipsshow("Network_Connection_Error".GetLanguage(_globalVariable));
                }
                else
                {
                    _publicHelper.Tipsshow(e.Message);
                }
            }
            else
            {
                SignInPublic.IShttp = true;
                await Register();
            }
        }
    }
}
