/*
 * Drives the sign-in page: it binds the account, password and remember-me fields, reloads any
 * remembered credentials from an XML file, and logs the user in by email or phone number. Each
 * request copies the public fields of a request struct into a sorted dictionary, swaps the
 * signature field for the app key, hashes the result to fill the signature, and then posts every
 * field as form values. A successful login fills the shared session fields, saves or clears the
 * remembered credentials, fetches the nickname through GetUserInfo, and only then switches to the
 * main view. InitBinding must run before a successful SignIn, because it fills the fixed fields of
 * the user-info request.
 */
using Avalonia.Media.Imaging;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using static DorbeTix.Helpers.SignInPublic;
using System.Reflection;
using System.Net;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.IO;
using static DorbeTix.Helpers.SignInJson;
using DorbeTix.Helpers.Extensions;

namespace DorbeTix.ViewModels.Pages
{
    public partial class LogInViewModel : ViewModelBase
    {

        private string _txtPhoneNumber;

        public string TxtPhoneNumber
        {
            get { return _txtPhoneNumber; }
            set { SetProperty(ref _txtPhoneNumber, value); }
        }

        private string _password;

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        /// <summary>
        /// Backs the remember-me checkbox; SignIn writes it to the XML file as the AutoLogon node
        /// and decides from it whether to keep or blank the stored account and password.
        /// </summary>
        private bool _rememberPassword;

        public bool RememberPassword
        {
            get { return _rememberPassword; }
            set { SetProperty(ref _rememberPassword, value); }
        }

        /// <summary>
        /// Not read or written anywhere else in this class; the view binds it to show or hide the
        /// password.
        /// </summary>
        private bool _isPasswordVisible;

        public bool IsPasswordVisible
        {
            get { return _isPasswordVisible; }
            set { SetProperty(ref _isPasswordVisible, value); }
        }

        //登录类
        private SignInStruct.SignInEmail signInEmail;
        /// <summary>
        /// The email and phone request structs are rebuilt on each attempt; reflection walks their
        /// public fields in declaration order to build both the signed content and the posted form.
        /// </summary>
        private SignInStruct.SignIn signInPhone;
        /// <summary>
        /// Unlike the login structs, this one is only filled once in InitBinding and then reused;
        /// GetUserInfo updates only its timestamp, userId and signature on each call.
        /// </summary>
        private SignInStruct.GetUserInfo getUserInfo;
        private readonly Logs.LogHelper _logHelper;

        private readonly PublicHelper _publicHelper;

        /// <summary>
        /// File name passed to every Read and updateinfo call; the nodes below /AccountPassword
        /// hold AutomaticLogon, AutoLogon, Account and Password as strings.
        /// </summary>
        private const string AccountPassword = "AccountPassword.xml";

        private IGlobalEvent _globalEvent;

        private SignInLanguageAdmin _signInLanguageAdmin;

        private readonly GlobalVariable _globalVariable;

        private SignInPublic _signInPublic;

        public LogInViewModel(IGlobalEvent globalEvent, SignInLanguageAdmin signInLanguageAdmin,GlobalVariable globalVariable, SignInPublic signInPublic,
            Logs.LogHelper logHelper, PublicHelper publicHelper)
        {
            _globalEvent = globalEvent;

            _signInLanguageAdmin = signInLanguageAdmin;

            _globalVariable = globalVariable;

            _signInPublic = signInPublic;

            _logHelper = logHelper;
            // Path.Combine with an empty first part returns "Logs/LogIn" unchanged, so the log
            // folder is relative to the working directory.
            _logHelper.Init(Path.Combine("", "Logs/LogIn"), "LogInViewModel", ".log");

            _publicHelper = publicHelper;
        }

        public override void InitBinding()
        {
            base.InitBinding();
            // Reset first so that a missing or unparsable AutoLogon node leaves the box unchecked;
            // bool.TryParse fails on an empty string.
            RememberPassword = false;
            //靠蓝色打勾记住账号密码,反显
            string check = _signInLanguageAdmin.Read(AccountPassword, $"/AccountPassword/AutomaticLogon", "");
            // AutoLogon is saved on every successful login as RememberPassword.ToString(), so
            // "True" or "False", which TryParse accepts in either case.
            RememberPassword = bool.TryParse(_signInLanguageAdmin.Read(AccountPassword, $"/AccountPassword/AutoLogon", ""), out var autoLogon) && autoLogon;
            // AutomaticLogon is the "true"/"false" string written by SetDefaultAccountPassword;
            // only when it parses as true are the stored account and password put back into the
            // fields, and the box is forced on even if AutoLogon said otherwise.
            if (bool.TryParse(check, out var automaticLogon) && automaticLogon)
            {
                RememberPassword = true;
                TxtPhoneNumber = _signInLanguageAdmin.Read(AccountPassword, $"/AccountPassword/Account", "");
                Password = _signInLanguageAdmin.Read(AccountPassword, $"/AccountPassword/Password", "");
            }
            //获取登录的用户信息
            getUserInfo.fun = "hmUserInfo";
            // These constant request fields stay set for the life of the view model, because
            // GetUserInfo never resets them before signing.
            getUserInfo.requestType = "User";
            getUserInfo.appId = SignInStruct.appId;
        }


        /// <summary>
        /// The RelayCommand attribute generates a command the view binds to; the method chooses the
        /// email or the phone path from the account text and reports every failure through
        /// Tipsshow, not by throwing.
        /// </summary>
        [RelayCommand]
        public async Task SignIn()
        {
            // An empty field stops here with a prompt; spaces alone pass this check but are
            // stripped below, so they fail the email and phone tests and the password length rule.
            if (string.IsNullOrEmpty(TxtPhoneNumber) || string.IsNullOrEmpty(Password))
            {
                _publicHelper.Tipsshow(StringEx.GetLanguage("Please_Enter_Account_And_Password", _globalVariable));
            }
            else
            {
                try
                {
                    if (IsEmail(TxtPhoneNumber?.Replace(" ", "")))//邮箱
                    {
                        signInEmail = new SignInStruct.SignInEmail();
                        signInEmail.phone = "";
                        signInEmail.signature = "";
                        signInEmail.requestType = "User";
                        signInEmail.fun = "newLogin";
                        signInEmail.appId = SignInStruct.appId;
                        signInEmail.email = TxtPhoneNumber.Replace(" ", "");
                        signInEmail.accountType = "2";
                        signInEmail.password = Password.Replace(" ", "");
                        // Length is measured after spaces are removed and both ends are inclusive:
                        // "abc 12345" becomes "abc12345", 8 characters, and passes, while "12 345"
                        // becomes 5 characters and is rejected.
                        if (signInEmail.password.Length < 6 || signInEmail.password.Length > 16)
                        {
                            _publicHelper.Tipsshow(StringEx.GetLanguage("PasswordLengthInvalid", _globalVariable));
                        }
                        else
                        {
                            // 设置为true将强制HttpWebRequest实例调用Microsoft.Net.HttpContinueDelegate的值
                            // 在Expect-Continue头的接收端
                            ServicePointManager.Expect100Continue = true;

                            // 新的SSL/TLs安全协议
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            //time
                            signInEmail.timestamp = GettimeStamp(DateTime.Now);
                            // SortedDictionary orders the fields by name, so the signed text does
                            // not depend on the order the fields are declared in; Add throws
                            // ArgumentException on a repeated key, which lands in the catch block.
                            IDictionary<string, string> dicATest = new SortedDictionary<string, string>();
                            //sign
                            foreach (FieldInfo info in signInEmail.GetType().GetFields())
                            {
                                // The signature field is swapped for the app key, so the key is
                                // part of the hashed content but is never posted, and whatever
                                // signature the struct already holds does not affect the new hash.
                                if (info.Name == "signature")
                                {
                                    dicATest.Add("appKey", SignInStruct.appKey);
                                }
                                else
                                {
                                    // A public field left null would throw NullReferenceException
                                    // on ToString here, which the catch block below handles.
                                    dicATest.Add(info.Name, info.GetValue(signInEmail).ToString());
                                }
                            }
                            // The signature has to be set before the form is built, because the
                            // next loop copies every field, including this one, into the posted
                            // values.
                            signInEmail.signature = SHA(GetSignContent(dicATest));
                            //获取结构体中变量的值
                            var postVars = new NameValueCollection();
                            foreach (FieldInfo info in signInEmail.GetType().GetFields())
                            {
                                postVars.Add(info.Name, info.GetValue(signInEmail).ToString());
                            }
                            //发送
                            using WebClient myWebClient = new WebClient();
                            var aa = myWebClient.Headers;
                            // ServicePointManager settings are process-wide, so the TLS 1.2 and
                            // Expect-Continue values set just above also apply to every later
                            // request made by the app.
                            aa.Add("language", SignInLanguageAdmin.LanguageMappingTable(SignInLanguageAdmin._DefaultLanguage));
                            // The await resumes when the full response body arrives; an HTTP error
                            // status or a connection failure raises a WebException, handled by the
                            // catch block.
                            byte[] responseArray = await myWebClient.UploadValuesTaskAsync(GeturlRegister, "POST", postVars);
                            RegistrationReturn1 tt = JsonConvert.DeserializeObject<RegistrationReturn1>(Encoding.UTF8.GetString(responseArray));
                            // ToLower makes the check case-insensitive, so "True" and "TRUE" also
                            // count as success; any other value, including "false", shows the
                            // server's Reason text.
                            if (tt.Success.ToLower() == "true")
                            {
                                // These are shared session fields; GetUserInfo reads userId from
                                // here, so they must be filled before it is awaited.
                                userId = tt.data.userid;
                                head_pic = tt.data.head_pic;
                                token = tt.data.token;
                                phone = tt.data.phone;
                                email = tt.data.email;
                                userName = tt.data.username;

                                //记住账号
                                if (RememberPassword)
                                {
                                    // The stored email and password are the space-stripped values
                                    // that were actually sent.
                                    SetDefaultAccountPassword("true", signInEmail.email, signInEmail.password);
                                }
                                else
                                {
                                    SetDefaultAccountPassword("false", "", "");
                                }
                                //保存自动登录
                                _signInLanguageAdmin.updateinfo(AccountPassword, $"/AccountPassword/AutoLogon", "", RememberPassword.ToString());
                                // The signed-in account is kept as the normalised email, with its
                                // spaces removed.
                                SignInStruct.accountNumber = signInEmail.email;
                                // Awaited before IsLogin and the view switch so the nickname is
                                // already in userName when the main view appears; a failure inside
                                // is only logged and does not stop the login.
                                await GetUserInfo();
                                IsLogin = true;
                                _globalEvent.Exec_ViewSwitch(null, $"MainViewModel");
                                _globalEvent.Exec_SigninCheck();
                            }
                            else
                            {
                                // On a rejected email login the shared account number is cleared
                                // before the server's reason is shown.
                                SignInStruct.accountNumber = string.Empty;
                                _publicHelper.Tipsshow(tt.Reason);
                            }

                        }
                    }
                    else if (_signInPublic.IsPhoneNumber(TxtPhoneNumber.Replace(" ", "")))//手机
                    {
                        signInPhone = new SignInStruct.SignIn();
                        // The phone number is sent without spaces, for example "138 0000 0000" is
                        // posted as "13800000000".
                        signInPhone.phone = TxtPhoneNumber.Replace(" ", "");
                        signInPhone.signature = "";
                        signInPhone.requestType = "User";
                        signInPhone.fun = "newLogin";
                        signInPhone.appId = SignInStruct.appId;
                        signInPhone.accountType = "1";
                        signInPhone.password = Password.Replace(" ", "");
                        if (signInPhone.password.Length < 6 || signInPhone.password.Length > 16)
                        {
                            _publicHelper.Tipsshow(StringEx.GetLanguage("PasswordLengthInvalid", _globalVariable));
                        }
                        else
                        {
                            //time
                            signInPhone.timestamp = GettimeStamp(DateTime.Now);
                            IDictionary<string, string> dicATest = new SortedDictionary<string, string>();
                            //sign
                            foreach (FieldInfo info in signInPhone.GetType().GetFields())
                            {
                                if (info.Name == "signature")
                                {
                                    dicATest.Add("appKey", SignInStruct.appKey);
                                }
                                else
                                {
                                    dicATest.Add(info.Name, info.GetValue(signInPhone).ToString());
                                }
                            }
                            signInPhone.signature = SHA(GetSignContent(dicATest));
                            //获取结构体中变量的值
                            var postVars = new NameValueCollection();
                            foreach (FieldInfo info in signInPhone.GetType().GetFields())
                            {
                                postVars.Add(info.Name, info.GetValue(signInPhone).ToString());
                            }
                            //发送
                            using WebClient myWebClient = new WebClient();

                            // 设置为true将强制HttpWebRequest实例调用Microsoft.Net.HttpContinueDelegate的值
                            // 在Expect-Continue头的接收端
                            ServicePointManager.Expect100Continue = true;

                            // 新的SSL/TLs安全协议
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                            // The language header is taken from the default language mapping, not
                            // from the current UI setting.
                            myWebClient.Headers.Add("language", SignInLanguageAdmin.LanguageMappingTable(SignInLanguageAdmin._DefaultLanguage));
                            byte[] responseArray = await myWebClient.UploadValuesTaskAsync(GeturlRegister, "POST", postVars);
                            RegistrationReturn1 tt = JsonConvert.DeserializeObject<RegistrationReturn1>(Encoding.UTF8.GetString(responseArray));
                            if (tt.Success.ToLower() == "true")
                            {
                                userId = tt.data.userid;
                                head_pic = tt.data.head_pic;
                                token = tt.data.token;
                                phone = tt.data.phone;
                                email = tt.data.email;
                                userName = tt.data.username;

                                //记住账号
                                if (RememberPassword)
                                {
                                    // This path stores TxtPhoneNumber and Password as typed,
                                    // spaces included, which InitBinding later restores into the
                                    // fields unchanged.
                                    SetDefaultAccountPassword("true", TxtPhoneNumber, Password);
                                }
                                else
                                {
                                    SetDefaultAccountPassword("false", "", "");
                                }
                                //保存自动登录
                                _signInLanguageAdmin.updateinfo(AccountPassword, $"/AccountPassword/AutoLogon", "", RememberPassword.ToString());
                                // The space-stripped phone number becomes the shared account
                                // number.
                                SignInStruct.accountNumber = signInPhone.phone;
                                await GetUserInfo();
                                IsLogin = true;
                                _globalEvent.Exec_ViewSwitch(null,$"MainViewModel");//执行跳转
                                _globalEvent.Exec_SigninCheck();
                            }
                            else
                            {
                                _publicHelper.Tipsshow(tt.Reason);
                            }
                        }
                    }
                    else
                    {
                        // Reached when the stripped text fits neither the email test nor
                        // IsPhoneNumber.
                        _publicHelper.Tipsshow(StringEx.GetLanguage("Please_Enter_Valid_Account", _globalVariable));
                    }
                }
                catch (Exception ex)
                {
                    // The message is logged with a local timestamp appended straight after it,
                    // with no separator.
                    _logHelper.WriteDebug("LogInViewModel", "SignIn:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // IShttp acts as a one-time retry flag: the first failure while it is false
                    // sets it and runs the whole SignIn again, including validation; it is never
                    // reset here, so every later failure goes straight to a message.
                    if (IShttp)
                    {
                        // Network failures are recognised by matching English substrings of the
                        // exception message; other wording falls through and the raw message is
                        // shown.
                        if (ex.Message.Contains("The remote name could not be resolved") ||
                            ex.Message.Contains("Unable to connect to the remote server")|| ex.Message.Contains("The underlying connection was closed"))
                        {
                            _publicHelper.Tipsshow(StringEx.GetLanguage("Network_Connection_Error", _globalVariable));
                        }
                        else
                        {
                            _publicHelper.Tipsshow(ex.Message);
                        }
                    }
                    else
                    {
                        IShttp = true;
                        await SignIn();
                    }
                }

            }
        }

        /// <summary>
        /// Writes the three nodes that InitBinding reads back; passing "false" with empty strings
        /// blanks the saved account and password instead of deleting the nodes.
        /// </summary>
        private void SetDefaultAccountPassword(string check, string PhoneNumber, string Password)
        {
            _signInLanguageAdmin.updateinfo(AccountPassword, $"/AccountPassword/AutomaticLogon", "", check);
            _signInLanguageAdmin.updateinfo(AccountPassword, $"/AccountPassword/Account", "", PhoneNumber);
            _signInLanguageAdmin.updateinfo(AccountPassword, $"/AccountPassword/Password", "", Password);
        }

        /// <summary>
        /// Fetches the user's nickname after login and copies it into SignInPublic.userName; it
        /// signs the request the same way SignIn does, and it catches and logs its own exceptions
        /// so that a caller is never interrupted.
        /// </summary>
        private async Task GetUserInfo()
        {
            try
            {
                // User info is posted to the same address as the login request; the fun value
                // "hmUserInfo" set in InitBinding tells the two calls apart.
                string _urlLogin = SignInPublic.GeturlRegister;

                // 设置为true将强制HttpWebRequest实例调用Microsoft.Net.HttpContinueDelegate的值
                // 在Expect-Continue头的接收端
                ServicePointManager.Expect100Continue = true;

                // 新的SSL/TLs安全协议
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                //time
                getUserInfo.timestamp = SignInPublic.GettimeStamp(DateTime.Now);
                // Depends on SignIn having just stored userId from the login response; the
                // timestamp and userId must both be set before the loop below, since they are part
                // of the signed content.
                getUserInfo.userId = userId;
                IDictionary<string, string> dicATest = new SortedDictionary<string, string>();
                //sign
                foreach (FieldInfo info in getUserInfo.GetType().GetFields())
                {
                    if (info.Name == "signature")
                    {
                        dicATest.Add("appKey", SignInStruct.appKey);
                    }
                    else
                    {
                        dicATest.Add(info.Name, info.GetValue(getUserInfo).ToString());
                    }
                }
                getUserInfo.signature = SHA(GetSignContent(dicATest));
                //获取结构体中变量的值
                var postVars = new NameValueCollection();
                foreach (FieldInfo info in getUserInfo.GetType().GetFields())
                {
                    postVars.Add(info.Name, info.GetValue(getUserInfo).ToString());
                }
                //发送
                using WebClient myWebClient = new WebClient();
                //的responseArray包含从服务器返回的数据
                byte[] responseArray = await myWebClient.UploadValuesTaskAsync(_urlLogin, "POST", postVars);
                RegistrationReturn1 tt = JsonConvert.DeserializeObject<RegistrationReturn1>(Encoding.UTF8.GetString(responseArray));
                // Only a successful response with a non-empty nickname changes anything; otherwise
                // userName keeps the username stored by SignIn.
                if (tt.Success.ToLower() == "true")
                {
                    var NM = tt.data.nickname;
                    if (!string.IsNullOrEmpty(NM))
                    {
                        SignInPublic.userName = NM;                        
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so SignIn carries on to set IsLogin and switch
                // views even when this request fails.
                _logHelper.WriteDebug("LogInViewModel", "GetUserInfo:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            }
        }
    }
}
