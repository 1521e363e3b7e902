/*
 * Acts as the HTTP client for a cloud print service. It exchanges a bearer token for a user key
 * and secret, pages through the account's equipment to learn each device's print command, and
 * posts one image as a signed print task. The worker calls GetPushVerifyInfoAsync first, because
 * ForwardImageToServerHelper signs with the key and secret it returns. GetCloudDevicesAsync
 * supplies the command type that picks the content markup. Every request builds its URL through
 * ServerUrl, so the static Server setting redirects all three calls at once. Failures are logged
 * and become false or null instead of exceptions.
 */
using MelteVia.Logs;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using static MelteVia.Interfaces.ServerInterface;

namespace MelteVia.Interfaces
{
    public class ServerInterface
    {
        private readonly Log _logger;
        /// <summary>
        /// Kept as a field, but GetCloudDevicesAsync still passes it through ServerUrl, so Server
        /// overrides it exactly like the inline URLs.
        /// </summary>
        private static readonly string _getCloudPrinterList = "https://developer.hprtcloud.com/apiAdmin/user/v1/equipment/list";

        /// <summary>
        /// MELTEVIA_SERVER (environment or appsettings): when set, it replaces scheme and host of the
        /// three URLs below, e.g. "http://127.0.0.1:5080"; empty keeps them as written.
        /// </summary>
        public static string Server;

        private static string ServerUrl(string url) => string.IsNullOrEmpty(Server) ? url : Server.TrimEnd('/') + new Uri(url).PathAndQuery;

        public ServerInterface()
        {
            _logger = new Log();
        }

        /// <summary>
        /// Wraps the image as Base64 inside printer markup chosen by printType, signs the request
        /// and posts it as JSON. Returns true only on a 2xx status. width and height reach the
        /// markup only on the TSPL branch for a serial containing Y100, and are inserted as given
        /// with "mm" appended.
        /// </summary>
        public async Task<bool> ForwardImageToServerHelper(byte[] imageData, string userKey, string userSecret, string equipmentSn, string printType, string orderNo = "", string width = "", string height = "")
        {
            // The checks are case-insensitive substring matches run in order, so a type containing
            // both "esc" and "TSPL" takes the ESC form. Every type that matches neither, including
            // an unknown one, gets the CLS plus Bitmap form. Example: printType "tspl", a serial
            // containing Y100, width "80" and height "300" give content starting "SIZE
            // 80mm,300mm<Rn/>".
            string imageBase = printType.IndexOf("esc", StringComparison.OrdinalIgnoreCase) >= 0
                                       ? "<Init>" + "<image>" + Convert.ToBase64String(imageData) + "</image>" + "<BR>" + "<DCUT m=65 n=0>"
                                       : printType.IndexOf("TSPL", StringComparison.OrdinalIgnoreCase) >= 0
                                       ? (
                                           equipmentSn.Contains("Y100")
                                               ? $"SIZE  {width}mm,{height}mm<Rn/>" + "CLS<Rn/>" + $"<Bitmap x=0 y=0>{Convert.ToBase64String(imageData)}<BR/>"
                                               : "CLS<Rn/>" + "<Bitmap x=0 y=0>" + Convert.ToBase64String(imageData) + "<BR/>"
                                         )
                                       : "CLS<Rn/>" + "<Bitmap x=0 y=0>" + Convert.ToBase64String(imageData) + "<BR/>";

            // Read once, so the signed value and the timestamp field sent alongside it are always
            // the same number of Unix seconds.
            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string signature;
            // HMAC-SHA256 keyed with the UTF-8 bytes of userSecret over userKey followed by the
            // decimal timestamp. It is rendered as 64 lowercase hex characters with no separators.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(userSecret)))
            {
                string payload = userKey + timestamp.ToString();
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(payload));
                signature = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }

            // System.Text.Json keeps these member names as written, so the wire fields are
            // user_key, timestamp, signature, equipment_sn, content, print_type and orderNo. Width
            // and height travel only inside content.
            var data = new
            {
                user_key = userKey,
                timestamp = timestamp,
                signature = signature,
                equipment_sn = equipmentSn,
                // 打印json
                content = imageBase,
                // 打印类型
                print_type = printType,
                // orderno
                orderNo = orderNo
            };

            try
            {
                using (var httpClient = new HttpClient())
                {
                    var json = System.Text.Json.JsonSerializer.Serialize(data);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    // Success is judged on the HTTP status alone; the response body is never read.
                    var response = await httpClient.PostAsync(ServerUrl("https://openapi.hprtcloud.com/api/v1/printTask"), content);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                // Network errors, timeouts and a malformed Server value that makes the request URI
                // invalid all end here as false.
                _logger.LogHelper($"转发图像错误: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns (null, null) on a non-2xx status or any exception. A 2xx body lacking data,
        /// user_key or user_secret makes GetProperty throw, which also ends as (null, null). A JSON
        /// null in either field comes back as null, which the worker treats as failure.
        /// </summary>
        public async Task<(string userKey, string userSecret)> GetPushVerifyInfoAsync(string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    var response = await httpClient.GetAsync(ServerUrl("https://developer.hprtcloud.com/apiAdmin/user/v1/equipment/getPushVerifyInfo"));

                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        using (var jsonDoc = JsonDocument.Parse(responseContent))
                        {
                            var dataElement = jsonDoc.RootElement.GetProperty("data");
                            var userKey = dataElement.GetProperty("user_key").GetString();
                            var userSecret = dataElement.GetProperty("user_secret").GetString();

                            return (userKey, userSecret);
                        }
                    }
                    else
                    {
                        _logger.LogHelper($"获取消息推送验证信息失败，状态码: {response.StatusCode}");
                        return (null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogHelper($"获取消息推送验证信息时发生错误: {ex.Message}");
                return (null, null);
            }
        }

        /// <summary>
        /// Returns data.list from the reply. It returns null when the status is not 2xx, the body's
        /// code is not 200, or anything throws. Only page and size are set, but Newtonsoft still
        /// serializes every other DevicesRegister field with its default value. The worker passes
        /// int.MaxValue as size to get everything in one page.
        /// </summary>
        public async Task<List<DevicesRegistrationReturnList>> GetCloudDevicesAsync(int page, int size, string Authorization)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // 创建查询条件类
                    var condition = new DevicesRegister { 
                        page = page,
                        size = size
                    };

                    // 将查询条件序列化为JSON字符串
                    var jsonContent = JsonConvert.SerializeObject(condition);
                    var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    //设置Bearer 授权进行访问 
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Authorization);
                    // 发送POST请求获取云打印机列表
                    var request = new HttpRequestMessage(HttpMethod.Post, ServerUrl(_getCloudPrinterList))
                    {
                        Content = content
                    };

                    var response = await client.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        // 将收到的消息反序列化为对象
                        var deviceInfo = JsonConvert.DeserializeObject<DevicesRegistrationReturn>(responseContent);
                        // The null-conditional covers an empty or literal-null body. A code of 200
                        // with no data object throws at the next line and ends in the catch as
                        // null.
                        if (deviceInfo?.code == 200)
                        {
                            return deviceInfo.data.list;
                        }
                        return null;
                    }
                    else
                    {
                        var errorContent = await response.Content.ReadAsStringAsync();
                        // Throwing only routes the status and error body into the log below; the
                        // caller still receives null.
                        throw new Exception($"HTTP Error: {response.StatusCode} - {errorContent}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogHelper($"获取设备列表错误: {ex.Message}");
                return null;
            }
        }

        //设备信息回参
        public class DevicesRegistrationReturnList
        {
            public int id { get; set; }
            public string user_id { get; set; }
            /// <summary>
            /// GetCommandBySN matches this value exactly and case-sensitively against the serial
            /// parsed from a print job.
            /// </summary>
            public string equipment_sn { get; set; }

            public long create_time { get; set; }
            public string name { get; set; }
            public string model_name { get; set; }
            public int status { get; set; }
            public long flow_expire_time { get; set; }
            public string surplus_flow { get; set; }
            public int sim_status { get; set; }
            public string network_type { get; set; }
            public long last_online_time { get; set; }
            public string iccid { get; set; }
            public string imei { get; set; }
            public string status_name { get; set; }
            public string sim_status_name { get; set; }
            /// <summary>
            /// 当前设备的打印指令
            /// </summary>
            public string command { get; set; }

        }

        //设备查询代码
        public struct DevicesRegister
        {
            /// <summary>
            /// 分页页数
            /// </summary>
            public int page { get; set; }
            /// <summary>
            /// 每页显示数量
            /// </summary>
            public int size { get; set; }
            /// <summary>
            /// 设备编号
            /// </summary>
            public string equipment_sn { get; set; }
            /// <summary>
            /// 设备型号
            /// </summary>
            public string model_name { get; set; }
            /// <summary>
            /// 设备昵称
            /// </summary>
            public string name { get; set; }
            /// <summary>
            /// 设备状态
            /// </summary>
            public int equipment_status { get; set; }
            /// <summary>
            /// 开始绑定时间
            /// </summary>
            public int bind_start_time { get; set; }
            /// <summary>
            /// 结束绑定时间
            /// </summary>
            public int bind_end_time { get; set; }
            /// <summary>
            /// 开始在线时间
            /// </summary>
            public int online_start_time { get; set; }
            /// <summary>
            /// 结束在线时间
            /// </summary>
            public int online_end_time { get; set; }
            /// <summary>
            /// SIM卡状态
            /// </summary>
            public int sim_status { get; set; }
            /// <summary>
            /// 流量卡到期状态（0：临近到期(7天内)，1：已到期）
            /// </summary>
            public int expire_type { get; set; }
            /// <summary>
            /// 查询最后走几位SIM卡编号
            /// </summary>
            public int card_num { get; set; }
        }

        //设备列表回参
        public class DevicesRegistrationReturn
        {
            public int code { get; set; }
            public bool status { get; set; }
            public string msg { get; set; }
            public DevicesRegistrationReturnData data { get; set; }
        }
        public class DevicesRegistrationReturnData
        {
            /// <summary>
            /// May be null if the reply omits it; GetCloudDevicesAsync passes that null on
            /// unchanged.
            /// </summary>
            public List<DevicesRegistrationReturnList> list { get; set; }

            public int count { get; set; }

        }
    }
}
