// ResetPasswordViewModel.cs

using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Logs;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static DorbeTix.Helpers.SignInStruct;
using static DorbeTix.Helpers.SignInJson;

using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DorbeTix.ViewModels.Pages
{
    public partial class ResetPasswordViewModel : ViewModelBase
    {
        /// <summary>
        /// Request body for the reset call, created in InitBinding. The Password, ConfirmPassword
        /// and VerificationCode setters write straight into it, so it is null and those setters
        /// throw until InitBinding has run.
        /// </summary>
        private ResetPassword resetPassword;
        /// <summary>
        /// These are the request bodies for sending a code by email or by SMS. GetVerificationCode
        /// picks one by the shape of the typed account and reuses the same object on every click,
        /// overwriting its address and timestamp.
        /// </summary>
        private MailboxVerification verificationCodeEmail;
        private VerificationCode verificationCodePhone;
        private readonly LogHelper _logHelper;
        private readonly GlobalVariable _globalVariable;
        private readonly SignInPublic _signInPublic;
        private readonly IGlobalEvent _globalEvent;

        private readonly PublicHelper _publicHelper;
        private string _getVerificationCodeButtonText;
        private string _txtPhoneNumber;
        private string _password;
        private string _confirmPassword;
        private bool _isPasswordVisible;
        private bool _isConfirmPasswordVisible;
        private string _verificationCode;

        /// <summary>
        /// Backing field for IsGetVerificationCodeButtonEnabled. It starts true, and Timer holds it
        /// false for the countdown, so clicks during that time are dropped by the check at the top
        /// of GetVerificationCode.
        /// </summary>
        private bool GetVerificationCodeButtonEnabled = true;

        public string GetVerificationCodeButtonText
        {
            get { return _getVerificationCodeButtonText; }

            set { SetProperty(ref _getVerificationCodeButtonText, value); }
        }

        public string TxtPhoneNumber
        {
            get { return _txtPhoneNumber; }
            set { SetProperty(ref _txtPhoneNumber, value); }
        }

        public bool IsGetVerificationCodeButtonEnabled
        {
            get { return GetVerificationCodeButtonEnabled; }
            set { SetProperty(ref GetVerificationCodeButtonEnabled, value); }
        }

        /// <summary>
        /// Both password setters write newPwd, so it holds whichever field changed last.
        /// ResetPassword sends only after checking that the two are equal, so at send time newPwd
        /// matches both.
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);
                resetPassword.newPwd = value;
            }
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                SetProperty(ref _confirmPassword, value);
                resetPassword.newPwd = value;
            }
        }

        public bool IsPasswordVisible
        {
            get => _isPasswordVisible;
            set { SetProperty(ref _isPasswordVisible, value); }
        }

        public bool IsConfirmPasswordVisible
        {
            get => _isConfirmPasswordVisible;
            set { SetProperty(ref _isConfirmPasswordVisible, value); }
        }

        /// <summary>
        /// The typed code is mirrored into the request's code field on every change, so
        /// ResetPassword needs no separate copy step.
        /// </summary>
        public string VerificationCode
        {
            get => _verificationCode;
            set { SetProperty(ref _verificationCode, value); resetPassword.code = value; }
        }

        public ResetPasswordViewModel(LogHelper logHelper, GlobalVariable globalVariable, SignInPublic signInPublic,
            IGlobalEvent globalEvent, PublicHelper publicHelper)
        {
            _logHelper = logHelper;
            _globalVariable = globalVariable; _signInPublic = signInPublic;
            _globalEvent = globalEvent;
            _publicHelper = publicHelper;
            // Path.Combine with an empty first part returns the second part unchanged, so logs go
            // under the relative Logs/ResetPassword path.
            _logHelper.Init(Path.Combine("", "Logs/ResetPassword"), "ResetPasswordViewModel");
        }

        /// <summary>
        /// SigninViewModel.ForgotPassword calls this on every switch to this view. Each call
        /// replaces all three request objects and clears the inputs, so no code, password or
        /// account from an earlier visit is resent.
        /// </summary>
        public override void InitBinding()
        {
            base.InitBinding();

            #region ""

            // These objects must exist before the property assignments below, because those
            // setters write into resetPassword. accountType starts as the email value "2";
            // ResetPassword sets it again in each branch.
            resetPassword = new ResetPassword { signature = "", requestType = "User", fun = "newEditUserPwd", appId = SignInStruct.appId, email = "", code = "", accountType = "2", newPwd = "", phone = "" };
            verificationCodeEmail = new MailboxVerification { signature = "", requestType = "User", fun = "sendEmail", appId = SignInStruct.appId, event_ = 2, };
            verificationCodePhone = new VerificationCode { signature = "", requestType = "User", fun = "smsValidate", appId = SignInStruct.appId, smsType = "2" };

            TxtPhoneNumber = "";
            VerificationCode = "";
            Password = "";
            ConfirmPassword = "";
            // Timer later replaces this caption with a countdown and then restores the same
            // localized key.
            GetVerificationCodeButtonText = "Get_Verification_Code".GetLanguage(_globalVariable);
            #endregion

        }

        [RelayCommand]
        public async Task GetVerificationCode()
        {
            if (IsGetVerificationCodeButtonEnabled)
            {
                try
                {
                    string replyString = "";
                    RegistrationReturn admin;
                    // Spaces are stripped before each test. The email test comes first, so input
                    // that passes as an email never reaches the phone test, and input that passes
                    // neither only shows a tip. TxtPhoneNumber must not be null here (InitBinding
                    // sets it to empty); otherwise Replace throws into the catch.
                    if (SignInPublic.IsEmail(TxtPhoneNumber.Replace(" ", "")))
                    {
                        verificationCodeEmail.email = TxtPhoneNumber.Replace(" ", "");
                        verificationCodeEmail.timestamp = SignInPublic.GettimeStamp(DateTime.Now);
                        // Signing parameters go into a SortedDictionary, so they reach
                        // GetSignContent ordered by key, whatever order GetFields returns.
                        IDictionary<string, string> parameters = new SortedDictionary<string, string>();
                        foreach (FieldInfo item in verificationCodeEmail.GetType().GetFields())
                        {
                            // appKey takes the signature field's place in the signed set, so a
                            // signature left on the object from an earlier click never feeds into
                            // the new hash.
                            if (item.Name == "signature")
                            {
                                parameters.Add("appKey", SignInStruct.appKey);
                                continue;
                            }
                            else if (item.Name == "event_")
                            {
                                // event_ is renamed to event in both the signed set and the posted
                                // form, so the server sees the same key the hash was built over.
                                parameters.Add("event", item.GetValue(verificationCodeEmail).ToString());
                                continue;
                            }
                            // Every public field must be non-null, since ToString on a null value
                            // throws and the request then ends in the catch block.
                            parameters.Add(item.Name, item.GetValue(verificationCodeEmail).ToString());
                        }

                        // The signature is stored back on the object before the second pass, so
                        // the posted form carries it alongside the fields it was computed from.
                        verificationCodeEmail.signature = SignInPublic.SHA(SignInPublic.GetSignContent(parameters));
                        var postVal = new NameValueCollection();
                        foreach (FieldInfo item in verificationCodeEmail.GetType().GetFields())
                        {
                            if (item.Name == "event_")
                            {
                                postVal.Add("event", item.GetValue(verificationCodeEmail).ToString());
                                continue;
                            }
                            postVal.Add(item.Name, item.GetValue(verificationCodeEmail).ToString());
                        }
                        using WebClient myWebClient = new WebClient();
                        // ServicePointManager is static, so these settings stay in force for the
                        // whole process, not just this WebClient.
                        ServicePointManager.Expect100Continue = true;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        myWebClient.Headers.Add("language", SignInLanguageAdmin.LanguageMappingTable(SignInLanguageAdmin._DefaultLanguage));
                        // Email and phone requests post to the same GeturlRegister address and
                        // differ only in their form fields, such as fun.
                        byte[] responseArray = await myWebClient.UploadValuesTaskAsync(SignInPublic.GeturlRegister, "POST", postVal);
                        replyString = Encoding.UTF8.GetString(responseArray);
                    }
                    else if (_signInPublic.IsPhoneNumber(TxtPhoneNumber.Replace(" ", "")))
                    {
                        // The phone object is signed and posted with its field names unchanged;
                        // only signature is swapped for appKey in the signed set.
                        verificationCodePhone.phone = TxtPhoneNumber.Replace(" ", "");
                        verificationCodePhone.timestamp = SignInPublic.GettimeStamp(DateTime.Now);
                        IDictionary<string, string> parameters = new SortedDictionary<string, string>();
                        foreach (FieldInfo item in verificationCodePhone.GetType().GetFields())
                        {
                            if (item.Name == "signature")
                            {
                                parameters.Add("appKey", SignInStruct.appKey);
                                continue;
                            }
                            parameters.Add(item.Name, item.GetValue(verificationCodePhone).ToString());
                        }
                        verificationCodePhone.signature = SignInPublic.SHA(SignInPublic.GetSignContent(parameters));
                        var postVal = new NameValueCollection();
                        foreach (FieldInfo item in verificationCodePhone.GetType().GetFields())
                        {
                            postVal.Add(item.Name, item.GetValue(verificationCodePhone).ToString());
                        }
                        using WebClient myWebClient = new WebClient();
                        ServicePointManager.Expect100Continue = true;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        myWebClient.Headers.Add("language", SignInLanguageAdmin.LanguageMappingTable(SignInLanguageAdmin._DefaultLanguage));
                        byte[] responseArray = await myWebClient.UploadValuesTaskAsync(SignInPublic.GeturlRegister, "POST", postVal);
                        replyString = Encoding.UTF8.GetString(responseArray);
                    }
                    else
                    {
                        _publicHelper.Tipsshow("Please_Enter_Valid_Account".GetLanguage(_globalVariable));
                        return;
                    }
                    admin = JsonConvert.DeserializeObject<RegistrationReturn>(replyString);
                    // Success is compared as text, ignoring case, so "True" and "true" both start
                    // the countdown.
                    if (admin.Success.ToLower() == "true")
                    {
                        // The countdown runs on its own thread because Timer blocks with
                        // Thread.Sleep. The boxed 60 is the number of seconds.
                        Thread t = new Thread(Timer);
                        t.Start(60);
                    }
                    else
                    {
                        // On refusal, the server's Reason text is shown as it is, and the button
                        // stays enabled for another try.
                        _publicHelper.Tipsshow(admin.Reason);
                    }

                }
                catch (Exception ex)
                {
                    _logHelper.WriteDebug("RegisterViewModel", "GetVerificationCode:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // The static SignInPublic.IShttp flag allows one repeat. When it is false, the
                    // catch sets it and calls the method again. A failure while it is already true
                    // is reported instead: a localized network-error tip for the three matched
                    // connection messages, or the raw exception text otherwise.
                    if (SignInPublic.IShttp)
                    {
                        if (ex.Message.Contains("The remote name could not be resolved") || ex.Message.Contains("Unable to connect to the remote server") ||
                            ex.Message.Contains("The underlying connection was closed"))
                        {
                            _publicHelper.Tipsshow("Network_Connection_Error".GetLanguage(_globalVariable));
                        }
                        else
                        {
                            _publicHelper.Tipsshow(ex.Message);
                        }
                    }
                    else
                    {
                        SignInPublic.IShttp = true;
                        // The repeat runs the whole method again, including the enabled check and
                        // a freshly timestamped, re-signed request.
                        await GetVerificationCode();
                    }
                }

            }
        }

        /// <summary>
        /// 启用验证码定时器
        /// </summary>
        /// <param name="time">时长默认60秒</param>
        private void Timer(object time)
        {
            try
            {
                // time arrives as an object from Thread.Start. Anything but a boxed int makes the
                // cast throw, which the catch only logs, leaving the button as it was.
                int waitTime = (int)time;
                // Invoke waits for the UI thread, so the button is disabled before the first
                // second is counted.
                Dispatcher.UIThread.Invoke(() => IsGetVerificationCodeButtonEnabled = false);
                while (waitTime > 0)
                {
                    waitTime--;
                    // Decrementing before posting makes the caption run from 59 down to 0 for a
                    // start value of 60. Post does not wait, and the lambda reads waitTime when
                    // the UI thread runs it, so it shows the count current at that moment.
                    Dispatcher.UIThread.Post(() =>
                    {
                        GetVerificationCodeButtonText = string.Format("Retry_After_Seconds".GetLanguage(_globalVariable), waitTime.ToString());
                    });
                    // Sleep blocks only this worker thread; 60 passes take about 60 seconds in
                    // total.
                    Thread.Sleep(1000);
                }
                // After the loop, the caption returns to the localized default and clicking is
                // allowed again. If an exception ends the loop early, this reset is skipped.
                Dispatcher.UIThread.Post(() =>
                {
                    GetVerificationCodeButtonText = "Get_Verification_Code".GetLanguage(_globalVariable);
                    IsGetVerificationCodeButtonEnabled = true;
                });
            }
            catch (Exception ex)
            {
                _logHelper.WriteDebug("PostRequest", "Timer:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Validates the inputs locally, then signs and posts the reset request for an email or
        /// phone account. It shows the server's reply and, on success, raises the global
        /// return-to-login event.
        /// </summary>
        [RelayCommand]
        public async Task ResetPassword()
        {
            #region 

            try
            {
                // Checks run in this order and stop at the first failure: a non-blank code, then a
                // password of 6 to 16 characters inclusive (5 fails, 16 passes), then equality
                // with the confirmation.
                if (String.IsNullOrWhiteSpace(VerificationCode))
                {
                    _publicHelper.Tipsshow("Verification_Code_Error".GetLanguage(_globalVariable));
                    return;
                }
                if (Password.Length < 6 || Password.Length > 16)
                {
                    _publicHelper.Tipsshow("PasswordLengthInvalid".GetLanguage(_globalVariable));
                    return;
                }

                if (Password != ConfirmPassword)
                {
                    _publicHelper.Tipsshow("PasswordsDiffer".GetLanguage(_globalVariable));
                    return;
                }

                string replyString = "";
                // accountType tells the two cases apart: "2" for an email account, "1" for a phone
                // account. The request object persists between calls, so a phone stored by an
                // earlier phone attempt stays in the email request until InitBinding recreates it.
                if (SignInPublic.IsEmail(TxtPhoneNumber.Replace(" ", "")))
                {
                    resetPassword.accountType = "2";
                    resetPassword.email = TxtPhoneNumber.Replace(" ", "");
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    resetPassword.timestamp = SignInPublic.GettimeStamp(DateTime.Now);
                    IDictionary<string, string> parameters = new SortedDictionary<string, string>();
                    // This uses the same signing scheme as GetVerificationCode: fields sorted by
                    // name, appKey in the signature's slot, the hash stored back, then every field
                    // posted.
                    foreach (FieldInfo item in resetPassword.GetType().GetFields())
                    {
                        if (item.Name == "signature")
                        {
                            parameters.Add("appKey", SignInStruct.appKey);
                            continue;
                        }
                        parameters.Add(item.Name, item.GetValue(resetPassword).ToString());
                    }
                    resetPassword.signature = SignInPublic.SHA(SignInPublic.GetSignContent(parameters));
                    var postVal = new NameValueCollection();
                    foreach (FieldInfo item in resetPassword.GetType().GetFields())
                    {
                        postVal.Add(item.Name, item.GetValue(resetPassword).ToString());
                    }
                    using WebClient myWebClient = new WebClient();
                    myWebClient.Headers.Add("language", SignInLanguageAdmin.LanguageMappingTable(SignInLanguageAdmin._DefaultLanguage));
                    byte[] responseArray = await myWebClient.UploadValuesTaskAsync(SignInPublic.GeturlRegister, "POST", postVal);
                    replyString = Encoding.UTF8.GetString(responseArray);
                }
                else if (_signInPublic.IsPhoneNumber(TxtPhoneNumber.Replace(" ", "")))
                {
                    resetPassword.accountType = "1";
                    // In the phone branch, email is filled with a fixed constant instead of
                    // anything the user typed.
                    resetPassword.email = "reset.user@mail.example";
                    resetPassword.phone = TxtPhoneNumber.Replace(" ", "");
                    resetPassword.timestamp = SignInPublic.GettimeStamp(DateTime.Now);
                    IDictionary<string, string> parameters = new SortedDictionary<string, string>();
                    foreach (FieldInfo item in resetPassword.GetType().GetFields())
                    {
                        if (item.Name == "signature")
                        {
                            parameters.Add("appKey", SignInStruct.appKey);
                            continue;
                        }
                        parameters.Add(item.Name, item.GetValue(resetPassword).ToString());
                    }
                    resetPassword.signature = SignInPublic.SHA(SignInPublic.GetSignContent(parameters));
                    var postVal = new NameValueCollection();
                    foreach (FieldInfo item in resetPassword.GetType().GetFields())
                    {
                        postVal.Add(item.Name, item.GetValue(resetPassword).ToString());
                    }
                    using WebClient myWebClient = new WebClient();
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    myWebClient.Headers.Add("language", SignInLanguageAdmin.LanguageMappingTable(SignInLanguageAdmin._DefaultLanguage));
                    byte[] responseArray = await myWebClient.UploadValuesTaskAsync(SignInPublic.GeturlRegister, "POST", postVal);
                    replyString = Encoding.UTF8.GetString(responseArray);
                }
                else
                {
                    _publicHelper.Tipsshow("Please_Enter_Valid_Account".GetLanguage(_globalVariable));
                    return;
                }

                // Reason is shown whether or not the reset succeeded, so the user sees the
                // server's message in both cases.
                RegistrationReturn admin = JsonConvert.DeserializeObject<RegistrationReturn>(replyString);
                _publicHelper.Tipsshow(admin.Reason);
                if (admin.Success.ToLower() == "true")
                {
                    // SigninViewModel binds its ReturnLogin, which shows the login tab, through
                    // Bind_ReturnLoginCalk on the global event object.
                    await _globalEvent.Exec_ReturnLogin();
                }
            }
            catch (Exception ex)
            {
                _logHelper.WriteDebug("RegisterViewModel", "ResetPassword:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // The same single-repeat rule as GetVerificationCode applies here, keyed on the
                // static IShttp flag.
                if (SignInPublic.IShttp)
                {
                    if (ex.Message.Contains("The remote name could not be resolved") || ex.Message.Contains("Unable to connect to the remote server") ||
                        ex.Message.Contains("The underlying connection was closed"))
                    {
                        _publicHelper.Tipsshow("Network_Connection_Error".GetLanguage(_globalVariable));
                    }
                    else
                    {
                        _publicHelper.Tipsshow(ex.Message);
                    }
                }
                else
                {
                    SignInPublic.IShttp = true;
                    // The repeat redoes the validation and builds a new timestamp and signature.
                    await ResetPassword();
                }
            }

            #endregion
        }
    }
}
