using DorbeTix.Helpers.HttpHelpers;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace DorbeTix.Helpers
{
    /// <summary>
    /// Form posts to the upgrade server: the model catalogue (driver packages per model), the app's
    /// version check, and the firmware look-up URLs the firmware page posts to itself. Replies are
    /// ResponseItem JSON; code 200 is success.
    /// </summary>
    public class PostRequest
    {
        private static string _modelInfo => GlobalData.ServerUrl("https://upgrade.example/api/v1/model/modelInfo");
        private static string _renew => GlobalData.ServerUrl("https://upgrade.example/api/v1/version/renew");
        public static string modelMappingFind => GlobalData.ServerUrl("https://upgrade.example/api/v1/firmware/modelMappingFind");
        public static string getPrinterCode => GlobalData.ServerUrl("https://upgrade.example/api/v1/firmware/getPrinterCode");

        /// <summary>
        /// Catalogue entry of one model (a key may hold several model names joined by "、").
        /// </summary>
        public class Data
        {
            public string system_name { get; set; }
            public string cn_desc { get; set; }
            public string en_desc { get; set; }
            public string cn_version { get; set; }
            public string en_version { get; set; }
            public string cn_annex_url { get; set; }
            public string en_annex_url { get; set; }
            public string silent_annex_url { get; set; }
        }

        public class ModelMappingFind
        {
            public string model_code;
            public string model_name;
        }

        public class ModelMappingRoot : ResponseItem<ModelMappingData>
        {
        }

        public class ModelMappingData
        {
            public string model_code { get; set; }
            public int update_type { get; set; }
        }

        public class RevDownload
        {
            public string model_code;
            public string firm_printer_v;
            public string model_sn;
            public string rev_type;
            public string tool_version;
            public string app_printer_v;
        }

        public class RevDownloadRoot : ResponseItem<RevDownloadData>
        {
        }

        public class RevDownloadData
        {
            public string firm_printer_v { get; set; }
            public string file_url { get; set; }
        }

        public class RenewData
        {
            public string version { get; set; }
            public string url { get; set; }
            public string msg { get; set; }
            public bool show_popup { get; set; }
        }

        /// <summary>
        /// The catalogue keyed by model name, or null when the server can't be reached or refuses.
        /// </summary>
        public Dictionary<string, Data>? GetModelInfo()
        {
            try
            {
                var reply = Post<Dictionary<string, Data>>(_modelInfo, new NameValueCollection { { "appId", GlobalData.AppConfig.AppId } });
                return reply?.code == 200 ? reply.data : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The newest version the server offers, where to download it, its message and whether to
        /// prompt; false when the server can't be asked.
        /// </summary>
        public bool RenewI(out string version, out string url, out string msg, out bool showPopup)
        {
            version = url = msg = "";
            showPopup = false;
            try
            {
                var reply = Post<RenewData>(_renew, new NameValueCollection { { "appId", GlobalData.AppConfig.AppId }, { "version", GlobalData.AppConfig.Version ?? "" } });
                if (reply?.code != 200 || reply.data == null) return false;
                version = reply.data.version;
                url = reply.data.url;
                msg = reply.data.msg;
                showPopup = reply.data.show_popup;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static ResponseItem<T>? Post<T>(string url, NameValueCollection form)
        {
            byte[] result = new WebClient().UploadValues(url, "POST", form);
            return JsonConvert.DeserializeObject<ResponseItem<T>>(Encoding.UTF8.GetString(result));
        }
    }
}
