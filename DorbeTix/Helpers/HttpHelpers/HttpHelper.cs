/*
 * Every public call goes through SendAsync, which sends on one shared HttpClient, adds a
 * form-encoded body when a dictionary is given and reads the whole body as ResponseItem<T>. The
 * GET calls pass their one parameter escaped in the query string, and a null argument becomes an
 * empty value. Only AddSuggestion asks SendAsync to rethrow, so its failures become a message
 * instead of a null.
 */
using System.Net.Http;
using DorbeTix.Models;
using Newtonsoft.Json;

namespace DorbeTix.Helpers.HttpHelpers
{
    /// <summary>
    /// The after-sales service: printer models, the product class (middle class) of a model, the
    /// service outlets of a class, feedback (suggestions), and the payment state of the remote install
    /// service. Answers are read as ResponseItem ({code,status,msg,data}); lists come back empty when
    /// the call fails.
    /// </summary>
    public class HttpHelper
    {
        private static string _models => GlobalData.ServerUrl("https://service.example/api/v1/wx/models");
        private static string _middleClass => GlobalData.ServerUrl("https://service.example/api/v1/wx/middleClass");
        private static string _wxList => GlobalData.ServerUrl("https://service.example/api/v1/wx/list");
        private static string _addSuggestion => GlobalData.ServerUrl("https://service.example/api/v1/suggestion/add");
        private static string _remoteInstallOrder => GlobalData.ServerUrl("https://service.example/api/v1/pay/remoteInstallOrder");

        private static readonly HttpClient _httpClient = new HttpClient();

        public static async Task<List<string>> GetModels()
        {
            // The answer's code is not checked: whatever data deserializes is used, and a missing
            // data or a failed call gives an empty list.
            return (await SendAsync<List<string>>(HttpMethod.Get, _models, null))?.data ?? new List<string>();
        }

        public static async Task<List<string>> GetMiddleClassByModel(string model)
        {
            // For example, model "SP 410" is sent as ?model=SP%20410.
            return (await SendAsync<List<string>>(HttpMethod.Get, _middleClass + "?model=" + Uri.EscapeDataString(model ?? ""), null))?.data ?? new List<string>();
        }

        public static async Task<List<ServiceOutlet>> GetWXList(string code)
        {
            return (await SendAsync<List<ServiceOutlet>>(HttpMethod.Get, _wxList + "?code=" + Uri.EscapeDataString(code ?? ""), null))?.data ?? new List<ServiceOutlet>();
        }

        /// <summary>
        /// Null when the suggestion was taken; otherwise the server's message (or the failure's).
        /// </summary>
        public static async Task<string?> AddSuggestion(string name, string phone, string companyName, int projectCount, string content, string imageUrl, string videoUrl, string attachmentUrl)
        {
            try
            {
                // throwOnFailure lets network and parse errors reach the catch below, so their own
                // text is returned instead of "no answer".
                var response = await SendAsync<object>(HttpMethod.Post, _addSuggestion, new Dictionary<string, string>
                {
                    ["name"] = name ?? "",
                    ["phone"] = phone ?? "",
                    ["company_name"] = companyName ?? "",
                    ["project_count"] = projectCount.ToString(),
                    ["content"] = content ?? "",
                    ["image_url"] = imageUrl ?? "",
                    ["video_url"] = videoUrl ?? "",
                    ["attachment_url"] = attachmentUrl ?? ""
                }, true);
                // An empty body deserializes to null and gives "no answer", as does a non-200
                // answer without msg.
                return response?.code == 200 ? null : response?.msg ?? "no answer";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Whether the user's remote install order is paid; false when the billing service can't tell.
        /// </summary>
        public static async Task<bool> GetRemoteInstallPaid(string userId)
        {
            var response = await SendAsync<RemoteInstallOrder>(HttpMethod.Post, _remoteInstallOrder, new Dictionary<string, string> { ["user_id"] = userId ?? "" });
            // Both the code and the flag must hold: a failed call, a code other than 200 or a
            // missing data all give false.
            return response?.code == 200 && response.data?.paid == true;
        }

        public class RemoteInstallOrder
        {
            public string order_no { get; set; }
            public bool paid { get; set; }
        }

        private static async Task<ResponseItem<T>?> SendAsync<T>(HttpMethod method, string url, Dictionary<string, string>? form, bool throwOnFailure = false)
        {
            try
            {
                using var request = new HttpRequestMessage(method, url);
                if (form != null)
                    request.Content = new FormUrlEncodedContent(form);
                // ConfigureAwait(false) lets the continuation run off the caller's context; the
                // HTTP status is not checked, so an error answer that is valid JSON is still read.
                using var resp = await _httpClient.SendAsync(request).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<ResponseItem<T>>(await resp.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            catch when (!throwOnFailure)
            {
                return null;
            }
        }
    }
}
