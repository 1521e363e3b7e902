/*
 * Every public call goes through Post, which serializes the request object with Newtonsoft.Json,
 * sends it synchronously on one shared HttpClient and reads the whole body as ResponseItem<T>. The
 * list calls keep only data.list, so a failed call and an answer without a list both give null.
 * The action calls go through Act, which drops the data and passes on Post's message, so null
 * there means the server answered code 200.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace DorbeTix.Helpers.HttpHelpers
{
    /// <summary>
    /// The cloud-device service of the signed-in user: bound devices, binding, unbinding, self-test
    /// print, print records and cancelling pending tasks. Each call posts JSON with the cloud token as
    /// Bearer and waits for the answer {code,status,msg,data}; code 200 is success. Lists come back null
    /// on failure; the actions return null on success, else the message to show.
    /// </summary>
    public class CloudPrinterHelper
    {
        /// <summary>
        /// These are expression-bodied, so GlobalData.ServerUrl runs on every call rather than once
        /// when the class loads.
        /// </summary>
        private static string _getCloudPrinterList => GlobalData.ServerUrl("https://developer.cloud.example/apiAdmin/user/v1/equipment/list");
        private static string _addEquipment => GlobalData.ServerUrl("https://developer.cloud.example/apiAdmin/user/v1/equipment/add");
        private static string _unbindEquipment => GlobalData.ServerUrl("https://developer.cloud.example/apiAdmin/user/v1/equipment/unbind");
        private static string _printSelfTest => GlobalData.ServerUrl("https://developer.cloud.example/apiAdmin/user/v1/equipment/printSelfTest");
        private static string _printRecord => GlobalData.ServerUrl("https://developer.cloud.example/apiAdmin/user/v1/equipment/printRecord");
        private static string _cancelTask => GlobalData.ServerUrl("https://developer.cloud.example/apiAdmin/user/v1/equipment/cancelTask");

        /// <summary>
        /// One client serves every call of this class and is never disposed; it carries no default
        /// headers because each request sets its own token.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// All bound devices when size is large enough; page counts from 1.
        /// </summary>
        public static List<DevicesRegistrationReturnList>? GetCloudDevices(int page, int size, string token) =>
            Post<DevicesRegistrationReturnData>(_getCloudPrinterList, new DevicesRegister { page = page, size = size }, token, out _)?.list;

        /// <summary>
        /// The whole list is sent as one JSON array in a single request, so one message comes back
        /// for the whole batch.
        /// </summary>
        public static string? AddDeviceInterfaces(List<AddDeviceInterfacesItems> items, string token) => Act(_addEquipment, items, token);

        /// <summary>
        /// EquipmentRequest also serializes page and size, which stay 0 for the unbind, self-test
        /// and cancel calls.
        /// </summary>
        public static string? UnbindEquipment(string sn, string token) => Act(_unbindEquipment, new EquipmentRequest { equipment_sn = sn }, token);

        public static string? PrintSelfTest(string sn, string token) => Act(_printSelfTest, new EquipmentRequest { equipment_sn = sn }, token);

        /// <summary>
        /// Cancels the device's tasks that are still waiting to print.
        /// </summary>
        public static string? CancelTask(string sn, string token) => Act(_cancelTask, new EquipmentRequest { equipment_sn = sn }, token);

        /// <summary>
        /// The device's print tasks, newest first.
        /// </summary>
        public static List<PrintRecordItem>? PrintRecord(int page, int size, string sn, string token) =>
            Post<PrintRecordData>(_printRecord, new EquipmentRequest { page = page, size = size, equipment_sn = sn }, token, out _)?.list;

        /// <summary>
        /// Post&lt;object&gt; reads data as an untyped object, which is discarded; only the message
        /// matters, e.g. code 200 gives null and {"code":500,"msg":"not bound"} gives "not bound".
        /// </summary>
        private static string? Act(string url, object body, string token)
        {
            Post<object>(url, body, token, out var msg);
            return msg;
        }

        /// <summary>
        /// Returns data when the answer's code is 200 (msg null); otherwise null, and msg is the
        /// answer's message, the HTTP status or the error.
        /// </summary>
        private static T? Post<T>(string url, object body, string token, out string? msg) where T : class
        {
            try
            {
                // Newtonsoft writes every property, nulls and zeros included, so a DevicesRegister
                // with only page and size set still sends each filter field.
                using var request = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
                };
                // The token is set on the request rather than on the shared client, so calls with
                // different tokens do not overwrite each other's header.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // Send and ReadAsStream are the synchronous forms, so the calling thread waits for
                // the whole exchange; the HTTP status is not checked before the body is read.
                using var response = _httpClient.Send(request);
                using var reader = new StreamReader(response.Content.ReadAsStream());
                // A body that is not JSON throws into the catch; an empty body deserializes to
                // null.
                var item = JsonConvert.DeserializeObject<ResponseItem<T>>(reader.ReadToEnd());
                // Traces: code 200 gives null; code 401 with msg "token expired" gives that text;
                // an empty body behind HTTP 502 gives "BadGateway"; code 500 without msg behind
                // HTTP 200 gives "OK".
                msg = item?.code == 200 ? null : item?.msg ?? response.StatusCode.ToString();
                // On code 200 the data is returned as read, which may itself be null; item cannot
                // be null here because its code was 200.
                return msg == null ? item!.data : null;
            }
            catch (Exception ex)
            {
                // Every failure from sending to parsing ends here, so callers never see an
                // exception, only its text as the message.
                msg = ex.Message;
                return null;
            }
        }

        //设备信息回参
        public class DevicesRegistrationReturnList
        {
            public int id { get; set; }
            public string user_id { get; set; }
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

        //设备查询代码: empty filters select every device
        public struct DevicesRegister
        {
            public int page { get; set; }
            public int size { get; set; }
            public string equipment_sn { get; set; }
            public string model_name { get; set; }
            public string name { get; set; }
            public int equipment_status { get; set; }
            public int bind_start_time { get; set; }
            public int bind_end_time { get; set; }
            public int online_start_time { get; set; }
            public int online_end_time { get; set; }
            public int sim_status { get; set; }
            public int expire_type { get; set; }
            public int card_num { get; set; }
        }

        public class DevicesRegistrationReturnData
        {
            /// <summary>
            /// This may be absent from the answer, in which case GetCloudDevices returns null just
            /// as on failure.
            /// </summary>
            public List<DevicesRegistrationReturnList> list { get; set; }
            public int count { get; set; }
        }

        public class AddDeviceInterfacesItems
        {
            public string name { get; set; }
            public string equipment_sn { get; set; }
            public string equipment_secret { get; set; }
        }

        public class EquipmentRequest
        {
            public int page { get; set; }
            public int size { get; set; }
            public string equipment_sn { get; set; }
        }

        public class PrintRecordItem
        {
            public int id { get; set; }
            public string print_id { get; set; }
            public string content { get; set; }
            /// <summary>
            /// CloudPrintTaskStatusEnum: 0 waiting, 1 printed, 2 cancelled.
            /// </summary>
            public int status { get; set; }
            public long create_time { get; set; }
            public long print_time { get; set; }
        }

        public class PrintRecordData
        {
            /// <summary>
            /// A missing list makes PrintRecord return null, the same value as a failed call.
            /// </summary>
            public List<PrintRecordItem> list { get; set; }
            public int count { get; set; }
        }
    }
}
