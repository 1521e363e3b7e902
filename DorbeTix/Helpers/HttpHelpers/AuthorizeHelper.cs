/*
 * Wraps the HTTP calls for login, user info, regions, real-name updates, upload tokens and user
 * keys. Most come in two forms: an async one on a shared HttpClient and a blocking one on
 * WebClient or a per-call client. Login and upload-token requests fill a struct, SHA-1 hash a
 * key=value string that includes the app key, store the hex digest in the struct's signature
 * field, then post every public field as a form. Login then calls user info, so the returned Data
 * carries that lookup's status. Every async form catches failures and returns null, 0, an empty
 * list or, for the authentication update, the exception text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DorbeTix.Models;
using Newtonsoft.Json;
using Qiniu.Storage;
using System.Runtime.CompilerServices;
namespace DorbeTix.Helpers.HttpHelpers
{
    public class AuthorizeHelper
    {
        /// <summary>
        /// Only the CloudToken setter assigns this field, so every change of value passes through
        /// the file save.
        /// </summary>
        private static string _cloudToken;
        public static string CloudToken
        {
            get => _cloudToken;
            // Assigning the value already held returns early, so the file is not rewritten; a null
            // value is saved as an empty file.
            set
            {
                if (_cloudToken == value) return;
                _cloudToken = value;
                SaveToFile(); // set 时自动保存到文件
            }
        }

        /// <summary>
        /// Creates the token's folder if it is absent, then overwrites the whole file. Exceptions
        /// are swallowed, so after a failed write the in-memory token is new while the file keeps
        /// its old contents.
        /// </summary>
        private static void SaveToFile()
        {
            try
            {
                string directory = Path.GetDirectoryName(StoragePath);
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
                File.WriteAllText(StoragePath, _cloudToken ?? string.Empty);
            }
            catch
            {
                // 忽略错误，不让影响业务
            }
        }
        /// <summary>
        /// These endpoints are expression-bodied properties, so GlobalData.ServerUrl runs again on
        /// each access rather than once.
        /// </summary>
        private static string _sevenCowCloudTokenRegistration => GlobalData.ServerUrl("https://upgrade-test.example/api/apiservice/apiroute");
        private static string _userKeyList => GlobalData.ServerUrl("https://upgrade-test.example/user/v1/user/userKeyList");
        private static string _authorizedLogin => GlobalData.ServerUrl("https://upgrade.example/api/apiservice/apiroute");
        /// <summary>
        /// 区域数据
        /// </summary>
        private static string _getRegions => GlobalData.ServerUrl("https://openapi.cloud.example/user/v1/getRegions");
        /// <summary>
        /// 修改实名认证信息
        /// </summary>
        private static string _updateAuthentication => GlobalData.ServerUrl("https://developer.cloud.example/apiAdmin/user/v1/user/updateAuthentication");
        /// <summary>
        /// 获取用户信息
        /// </summary>
        public static string _userInformation => GlobalData.ServerUrl("https://openapi.cloud.example/user/v1/user/userInfo");

        /// <summary>
        /// Reply to the real-name update; both UpdateAuthentication methods read only code and msg
        /// from it.
        /// </summary>
        public class UpdateAuthenticationRegistrationReturn
        {
            public int code { get; set; }
            public bool status { get; set; }
            public string msg { get; set; }
            public string data { get; set; }
        }

        public static Data AuthorizeStatus { get; set; }
        // MELTEVIA_DIR (environment), the same rule as MelteVia's: set, the token file is $MELTEVIA_DIR/CloudToken/CloudToken.txt.
        private static readonly string StoragePath = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELTEVIA_DIR")) ? @"C:\MelteVia\CloudToken\CloudToken.txt" : Path.Combine(Environment.GetEnvironmentVariable("MELTEVIA_DIR"), "CloudToken", "CloudToken.txt");

        /// <summary>
        /// Signs and posts an authorizedLogin request, then looks up the returned cloud token's
        /// user info and writes its status into Data.status, so that status is 0 if the lookup
        /// fails. An empty token returns null before any request. A non-2xx reply or any exception
        /// also returns null, and a reply without data returns null without the second call.
        /// </summary>
        public static async Task<Data> AuthorizedLoginAsync(string userId, string token)
        {
            if (string.IsNullOrEmpty(token)) return null;
            try
            {
                var registration = new Register
                {
                    appId = GlobalData.AppConfig.AppId,
                    fun = "authorizedLogin",
                    platform = 1,
                    requestType = "User",
                    timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    token = token,
                    userId = userId
                };
                // Keys appear in alphabetical order and include the app key, which Register has no
                // field for, so it is hashed but never posted. Any change to the order, spelling
                // or values here changes the digest.
                registration.signature = ComputeSHA1Hash($"appId={registration.appId}&appKey={GlobalData.AppConfig.AppKey}&fun={registration.fun}&platform={registration.platform}&requestType={registration.requestType}&timestamp={registration.timestamp}&token={token}&userId={userId}");

                // Every public field is posted, signature included; a null field such as a missing
                // userId becomes an empty string.
                var form = ToFormDictionary(registration);
                using var content = new FormUrlEncodedContent(form);
                using var request = new HttpRequestMessage(HttpMethod.Post, _authorizedLogin)
                {
                    Content = content
                };
                // EnsureSuccessStatusCode throws on a non-2xx status, which lands in the catch and
                // returns null.
                var resp = await _sharedHttpClient.SendAsync(request).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                var apiResult = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                var responseItem = JsonConvert.DeserializeObject<ResponseItem<Data>>(apiResult);
                if (responseItem?.data != null)
                {
                    // Replaces whatever status the login reply carried with the user-info status,
                    // which is 0 on any failure.
                    responseItem.data.status = await GetUserInfoAsync(responseItem.data.cloud_token).ConfigureAwait(false);
                }

                return responseItem?.data;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Blocking counterpart built on WebClient. Form values come from calling ToString on each
        /// field directly, so every field must be non-null; a null field throws and the catch
        /// returns null.
        /// </summary>
        public static Data AuthorizedLogin(string userId, string token)
        {
            try
            {
                if (string.IsNullOrEmpty(token))
                {
                    return null;
                }
                using var webClient = new WebClient();
                var registration = new Register
                {
                    appId = GlobalData.AppConfig.AppId,
                    fun = "authorizedLogin",
                    platform = 1,
                    requestType = "User",
                    timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    token = token,
                    userId = userId
                };

                registration.signature = ComputeSHA1Hash($"appId={registration.appId}&appKey={GlobalData.AppConfig.AppKey}&fun={registration.fun}&platform={registration.platform}&requestType={registration.requestType}&timestamp={registration.timestamp}&token={token}&userId={userId}");

                var nvc = new NameValueCollection();
                foreach (FieldInfo field in registration.GetType().GetFields())
                {
                    nvc.Add(field.Name, field.GetValue(registration).ToString());
                }

                // UploadValues posts the collection URL-encoded and throws WebException on an
                // error status, which the catch turns into null.
                var response = webClient.UploadValues(_authorizedLogin, "POST", nvc);

                var apiResult =
                    JsonConvert.DeserializeObject<ResponseItem<Data>>(Encoding.UTF8.GetString(response));

                // Replaces the login status with GetUserInfo's result; a reply with no data ends
                // in the catch and returns null.
                apiResult.data.status = GetUserInfo(apiResult.data.cloud_token);
                if (apiResult?.data.status != 1)
                {
                    return apiResult.data;
                }
                else
                {
                    return apiResult?.data;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns data.status only when the reply has status true, code 200 and non-null data. An
        /// empty token, a non-2xx reply, any other body or an exception all give 0, so 0 doubles as
        /// the failure value.
        /// </summary>
        public static async Task<int> GetUserInfoAsync(string token)
        {
            try
            {
                if (string.IsNullOrEmpty(token)) return 0;
                using var request = new HttpRequestMessage(HttpMethod.Get, _userInformation);
                // A token that already starts with Bearer, in any casing, is kept as is; otherwise
                // the scheme is added, so abc becomes Bearer abc. Parse then splits this into
                // scheme and parameter.
                string auth = token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? token : "Bearer " + token;
                request.Headers.Authorization = AuthenticationHeaderValue.Parse(auth);
                var resp = await _sharedHttpClient.SendAsync(request).ConfigureAwait(false);
                if (resp.IsSuccessStatusCode)
                {
                    var json = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var rsp = JsonConvert.DeserializeObject<ResponseItem<userInfoData>>(json);
                    if (rsp?.status == true && rsp.code == 200 && rsp.data != null)
                        return rsp.data.status;
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Blocking form that waits on .Result. The token is put after the Bearer scheme as given,
        /// without the prefix check the async form makes. Only an OK status with status true and
        /// code 200 returns data.status; every other case gives 0.
        /// </summary>
        public static int GetUserInfo(string token)
        {
            try
            {
                if (string.IsNullOrEmpty(token))
                {
                    return 0;
                }

                using var httpClient = new HttpClient
                {
                    DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) }
                };
                var result = httpClient.GetAsync(_userInformation).Result;

                if (result.StatusCode == HttpStatusCode.OK)
                {
                    var jsonResult = 
                        result.Content.ReadAsStringAsync().Result;

                    var resItem = JsonConvert.DeserializeObject<ResponseItem<userInfoData>>(jsonResult);
                    if (resItem?.status == true && resItem.code == 200)
                    {
                        return resItem.data.status;
                    }
                }
                else
                {
                    return 0;
                }

                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }


        /// <summary>
        /// Posts an empty form, adding a Bearer header only when the token is not blank. Never
        /// returns null: missing data, a non-2xx reply or any exception each produce a new empty
        /// list.
        /// </summary>
        public static async Task<List<RegionItemModel>> GetRegionsAsync(string token = null)
        {
            try
            {
                var form = new Dictionary<string, string>();

                // An empty dictionary still produces a URL-encoded body, so the request is sent as
                // a form POST with no fields.
                using var content = new FormUrlEncodedContent(form);
                using var request = new HttpRequestMessage(HttpMethod.Post, _getRegions)
                {
                    Content = content
                };

                if (!string.IsNullOrWhiteSpace(token))
                {
                    string auth = token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? token : "Bearer " + token;
                    request.Headers.Authorization = AuthenticationHeaderValue.Parse(auth);
                }

                var resp = await _sharedHttpClient.SendAsync(request).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                var apiResult = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                var responseItem = JsonConvert.DeserializeObject<ResponseItem<List<RegionItemModel>>>(apiResult);
                return responseItem?.data ?? new List<RegionItemModel>();
            }
            catch
            {
                return new List<RegionItemModel>();
            }
        }

        /// <summary>
        /// 获取区域数据
        /// </summary>
        /// <returns></returns>
        public static List<RegionItemModel> GetRegions(string token = null)
        {
            // Unlike GetRegionsAsync, this has no catch, so exceptions reach the caller, and it
            // returns the reply's data without substituting an empty list.
            var webClient = new WebClient();
            //增加token信息
            if (!string.IsNullOrWhiteSpace(token))
                webClient.Headers.Add("Authorization", token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? token : "Bearer " + token);
            //请求参数
            var nvc = new NameValueCollection();
            var response = webClient.UploadValues(_getRegions, "POST", nvc);
            var apiResult =
                JsonConvert.DeserializeObject<ResponseItem<List<RegionItemModel>>>(Encoding.UTF8.GetString(response));
            return apiResult.data;
        }

        /// <summary>
        /// Signs and posts the upload-token request and returns the reply's Data, which holds the
        /// token and url; any failure returns null.
        /// </summary>
        public static async Task<SevenCowCloudTokenData> ObtainSevenCowCloudTokenAsync()
        {
            try
            {
                var registration = new SevenCowCloudTokenRegister
                {
                    appId = GlobalData.AppConfig.AppId,
                    timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    fun = "permanentQnToken",
                    requestType = "File",
                    type = 1
                };
                // Unlike login, no platform, token or userId is signed here; the app key is again
                // hashed but has no field in the form.
                registration.signature = ComputeSHA1Hash($"appId={registration.appId}&appKey={GlobalData.AppConfig.AppKey}&fun={registration.fun}&requestType={registration.requestType}&timestamp={registration.timestamp}&type={registration.type}");

                var form = ToFormDictionary(registration);
                using var content = new FormUrlEncodedContent(form);
                using var request = new HttpRequestMessage(HttpMethod.Post, _sevenCowCloudTokenRegistration)
                {
                    Content = content
                };
                var resp = await _sharedHttpClient.SendAsync(request).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                var apiResult = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                // This reply uses its own envelope rather than ResponseItem. Newtonsoft matches
                // names case-insensitively, so lowercase JSON keys still fill these PascalCase
                // properties.
                var responseData = JsonConvert.DeserializeObject<SevenCowCloudTokenRegistrationReturn>(apiResult);
                return responseData?.Data;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Blocking form with no catch: errors from the post or the parse reach the caller, and a
        /// reply without Data returns null.
        /// </summary>
        public static SevenCowCloudTokenData ObtainSevenCowCloudToken()
        {
            var webClient = new WebClient();
            var registration = new SevenCowCloudTokenRegister
            {
                appId = GlobalData.AppConfig.AppId,
                timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                fun = "permanentQnToken",
                requestType = "File",
                type = 1
            };
            registration.signature = ComputeSHA1Hash($"appId={registration.appId}&appKey={GlobalData.AppConfig.AppKey}&fun={registration.fun}&requestType={registration.requestType}&timestamp={registration.timestamp}&type={registration.type}");

            var nvc = new NameValueCollection();
            foreach (FieldInfo field in registration.GetType().GetFields())
            {
                nvc.Add(field.Name, field.GetValue(registration).ToString());
            }
            var apiResult = webClient.UploadValues(_sevenCowCloudTokenRegistration, "POST", nvc);

            var responseData =
                JsonConvert.DeserializeObject<SevenCowCloudTokenRegistrationReturn>(Encoding.UTF8.GetString(apiResult));
            if (responseData?.Data != null)
            {
                return responseData.Data;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Signs only user_key and timestamp, with no app key, and returns the raw reply body for
        /// the caller to parse. A non-2xx status or any exception returns null.
        /// </summary>
        public static async Task<string> GetUserKeyListAsync(string userKey)
        {
            try
            {
                var registration = new DalnerixCloud
                {
                    user_key = userKey,
                    timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                };
                // Unlike the other signatures, user_key comes before timestamp, which is not
                // alphabetical; reordering them changes the digest.
                registration.signature = ComputeSHA1Hash($"user_key={registration.user_key}&timestamp={registration.timestamp}");

                var form = ToFormDictionary(registration);
                using var content = new FormUrlEncodedContent(form);
                using var request = new HttpRequestMessage(HttpMethod.Post, _userKeyList)
                {
                    Content = content
                };
                var resp = await _sharedHttpClient.SendAsync(request).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Blocking form of the same signed request; it returns nothing and has no catch, so
        /// exceptions reach the caller.
        /// </summary>
        public static void GetUserKeyList(string userKey)
        {
            var webClient = new WebClient();
            var registration = new DalnerixCloud
            {
                user_key = userKey,
                timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            registration.signature = ComputeSHA1Hash($"user_key={registration.user_key}&timestamp={registration.timestamp}");

            var nvc = new NameValueCollection();
            foreach (FieldInfo field in registration.GetType().GetFields())
            {
                nvc.Add(field.Name, field.GetValue(registration).ToString());
            }
            var apiResult = webClient.UploadValues(_userKeyList, "POST", nvc);
            Encoding.UTF8.GetString(apiResult);
        }


        /// <summary>
        /// Hashes the UTF-8 bytes of the input with SHA-1 and returns the 20-byte digest as 40
        /// lowercase hex characters. Equal inputs always give equal strings, and a null input
        /// throws from GetBytes.
        /// </summary>
        public static string ComputeSHA1Hash(string input)
        {
            // 使用SHA1.Create()是一种较好的实践方式
            using (SHA1 sha1 = SHA1.Create())
            {
                // 将字符串转换为字节数组
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);

                // 计算哈希值
                byte[] hashBytes = sha1.ComputeHash(inputBytes);

                // 将字节数组转换为字符串
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hashBytes)
                {
                    // x2 writes each byte as two lowercase digits, so 10 becomes 0a and 255
                    // becomes ff, which keeps the length at 40.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }


        /// <summary>
        /// Runs the blocking Qiniu FormUploader on a thread-pool task, with filepath as the local
        /// file, filename as the storage key and the given upload token. A code 200 result has its
        /// text parsed into hash and key; any other code or exception returns null.
        /// </summary>
        public static async Task<QiniuResult> ImageUploadAsync(string filename, string filepath, string token)
        {
            try
            {
                return await Task.Run(() =>
                {
                    var result = new FormUploader(new Config()).UploadFile(filepath, filename, token, null);
                    return result.Code == 200 ? JsonConvert.DeserializeObject<QiniuResult>(result.Text) : null;
                }).ConfigureAwait(false);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Runs the same upload on the calling thread and returns the same 200-or-null result; any
        /// exception, including a failed file read, returns null.
        /// </summary>
        public static QiniuResult ImageUpload(string filename, string filepath, string token)
        {
            try
            {
                var buffer = File.ReadAllBytes(filepath);
                var result = new FormUploader(new Config()).UploadFile(filepath, filename, token, null);
                if (result.Code == 200)
                {
                    return JsonConvert.DeserializeObject<QiniuResult>(result.Text);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the real-name form from whichever model is given and posts it, adding a Bearer
        /// header only when the token is not blank. Returns null for code 200, so callers treat
        /// null as success. Otherwise it returns the server's msg, a fallback text when msg or the
        /// whole reply is missing, or the exception message.
        /// </summary>
        public static async Task<string> UpdateAuthenticationAsync(int attest_type, IndividualModel individualModel, EnterpriseModel enterpriseModel, string token)
        {
            try
            {
                // Shared fields take the individual model first and the enterprise model second.
                // For example, with individualModel null and an enterprise Province set, province
                // comes from the enterprise. ID-card fields read only the individual model,
                // company fields only the enterprise model, and any missing value is sent as an
                // empty string.
                var registration = new UpdateAuthenticationRegister
                {
                    attest_type = attest_type.ToString(),
                    attest_name = individualModel?.AuthenticatorName ?? enterpriseModel?.AuthenticatorName ?? string.Empty,
                    province = individualModel?.Province ?? enterpriseModel?.Province ?? string.Empty,
                    city = individualModel?.City ?? enterpriseModel?.City ?? string.Empty,
                    district = individualModel?.District ?? enterpriseModel?.District ?? string.Empty,
                    address = individualModel?.BusinessArea ?? enterpriseModel?.BusinessArea ?? string.Empty,
                    id_card = individualModel?.IDCard ?? string.Empty,
                    id_card_front_url = individualModel?.IdCardEmblemUrl ?? string.Empty,
                    id_card_back_url = individualModel?.IdCardPortraitUrl ?? string.Empty,
                    company_name = enterpriseModel?.Name ?? string.Empty,
                    company_abbreviation = enterpriseModel?.ShortName ?? string.Empty,
                    social_credit_code = enterpriseModel?.SocialCreditCode ?? string.Empty,
                    business_license_url = enterpriseModel?.BusinessLicenseUrl ?? string.Empty
                };

                // This request carries no signature; only the Authorization header goes with the
                // form.
                var form = ToFormDictionary(registration);
                using var content = new FormUrlEncodedContent(form);
                using var request = new HttpRequestMessage(HttpMethod.Post, _updateAuthentication)
                {
                    Content = content
                };
                if (!string.IsNullOrWhiteSpace(token))
                {
                    string auth = token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? token : "Bearer " + token;
                    request.Headers.Authorization = AuthenticationHeaderValue.Parse(auth);
                }

                // There is no EnsureSuccessStatusCode here, so the body of an error status is
                // still parsed and its msg can reach the caller.
                var resp = await _sharedHttpClient.SendAsync(request).ConfigureAwait(false);
                var apiResult = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                var responseData = JsonConvert.DeserializeObject<UpdateAuthenticationRegistrationReturn>(apiResult);
                // For example, code 400 with msg X returns X. An empty body deserializes to null
                // and returns the fallback text.
                return responseData?.code == 200 ? null : (responseData?.msg ?? "未知返回");
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Sends the token as given, with no Bearer prefix added, and does not catch errors. Returns
        /// null on success (code 200), otherwise the server message or a fallback text.
        /// </summary>
        public static string UpdateAuthentication(int attest_type, IndividualModel individualModel, EnterpriseModel enterpriseModel, string token)
        {
            var webClient = new WebClient();
            webClient.Headers.Add("Authorization", token);

            var registration = new UpdateAuthenticationRegister
            {
                attest_type = attest_type.ToString(),
                attest_name = individualModel?.AuthenticatorName ?? enterpriseModel?.AuthenticatorName ?? "",
                province = individualModel?.Province ?? enterpriseModel?.Province ?? "",
                city = individualModel?.City ?? enterpriseModel?.City ?? "",
                district = individualModel?.District ?? enterpriseModel?.District ?? "",
                address = individualModel?.BusinessArea ?? enterpriseModel?.BusinessArea ?? "",
                id_card = individualModel?.IDCard ?? "",
                id_card_front_url = individualModel?.IdCardEmblemUrl ?? "",
                id_card_back_url = individualModel?.IdCardPortraitUrl ?? "",
                company_name = enterpriseModel?.Name ?? "",
                company_abbreviation = enterpriseModel?.ShortName ?? "",
                social_credit_code = enterpriseModel?.SocialCreditCode ?? "",
                business_license_url = enterpriseModel?.BusinessLicenseUrl ?? ""
            };

            //请求参数
            var nvc = new NameValueCollection();
            // Every field was set to a non-null string above, so calling ToString on each field
            // cannot meet null.
            foreach (FieldInfo field in registration.GetType().GetFields())
            {
                nvc.Add(field.Name, field.GetValue(registration).ToString());
            }
            var apiResult = webClient.UploadValues(_updateAuthentication, "POST", nvc);
            var responseData = JsonConvert.DeserializeObject<UpdateAuthenticationRegistrationReturn>(Encoding.UTF8.GetString(apiResult));

            return responseData?.code == 200 ? null : (responseData?.msg ?? "未知返回");
        }

        /// <summary>
        /// Form of the user-key request; reflection posts these three fields under their own names.
        /// </summary>
        public struct DalnerixCloud
        {
            public string signature;
            public long timestamp;
            public string user_key;
        }

        /// <summary>
        /// Login form. Reflection posts each public field in whatever order GetFields returns. The
        /// signature string is built separately, so a newly added field is posted but not signed
        /// unless the hash string changes too.
        /// </summary>
        public struct Register
        {
            public string signature;
            public long timestamp;
            public string fun;
            public string requestType;
            public string appId;
            public string userId;
            public string token;
            public int platform;
        }

        /// <summary>
        /// The upload-token request (fun permanentQnToken); field names become the form keys.
        /// </summary>
        public struct SevenCowCloudTokenRegister
        {
            public string signature;
            public long timestamp;
            public string fun;
            public string requestType;
            public string appId;
            public int type;
        }

        /// <summary>
        /// Values read from a successful upload's reply text; Newtonsoft ignores any other keys in
        /// that JSON.
        /// </summary>
        public class QiniuResult
        {
            public string hash { get; set; }
            public string key { get; set; }
        }


        /// <summary>
        /// All thirteen fields are strings, so each is posted as a form value directly; there is no
        /// signature field.
        /// </summary>
        public struct UpdateAuthenticationRegister
        {
            /// <summary>
            /// 认证类型  1实名认证  2企业认证
            /// </summary>
            public string attest_type;
            /// <summary>
            /// 姓名
            /// </summary>
            public string attest_name;
            /// <summary>
            /// 省份
            /// </summary>
            public string province;
            /// <summary>
            /// 市
            /// </summary>
            public string city;
            /// <summary>
            /// 县
            /// </summary>
            public string district;
            /// <summary>
            /// 街道名称
            /// </summary>
            public string address;
            /// <summary>
            /// 身份证号
            /// </summary>
            public string id_card;
            /// <summary>
            /// 身份证国徽照片
            /// </summary>
            public string id_card_front_url;
            /// <summary>
            /// 身份证头像照片
            /// </summary>
            public string id_card_back_url;
            /// <summary>
            /// 企业名称
            /// </summary>
            public string company_name;
            /// <summary>
            /// 企业简称
            /// </summary>
            public string company_abbreviation;
            /// <summary>
            /// 统一社会信用编码
            /// </summary>
            public string social_credit_code;
            /// <summary>
            /// 营业执照
            /// </summary>
            public string business_license_url;
        }
        /// <summary>
        /// Reused by every async call. Headers are set on each request message rather than on
        /// DefaultRequestHeaders, so concurrent calls do not share authorization.
        /// </summary>
        private static readonly HttpClient _sharedHttpClient = new HttpClient();
        /// <summary>
        /// Maps each public instance field to its name and ToString value, and null fields to empty
        /// strings. Properties are not included, so request types must hold their values in fields.
        /// </summary>
        private static Dictionary<string, string> ToFormDictionary(object obj)
        {
            var dict = new Dictionary<string, string>();
            foreach (var field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var value = field.GetValue(obj);
                dict[field.Name] = value != null ? value.ToString() : string.Empty;
            }
            return dict;
        }
    }
}
