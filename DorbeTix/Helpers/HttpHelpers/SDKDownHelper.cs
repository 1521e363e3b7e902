using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace DorbeTix.Helpers.HttpHelpers
{
    /// <summary>
    /// The SDK catalogue of the developer service: products (printer models), SDK types (categories),
    /// the SDK file of a product and type, and the download log. Every call carries the signed-in
    /// account token as a Bearer token and reads the answer as ResponseItem ({code,status,msg,data}).
    /// Lists come back empty and the file as null when the call fails.
    /// </summary>
    public class SDKDownHelper
    {
        private static string _productList => GlobalData.ServerUrl("https://openapi.cloud.example/sdk/v1/productList");
        private static string _categoryList => GlobalData.ServerUrl("https://openapi.cloud.example/sdk/v1/categoryList");
        private static string _annexInfo => GlobalData.ServerUrl("https://openapi.cloud.example/sdk/v1/annexInfo");
        private static string _downloadLog => GlobalData.ServerUrl("https://openapi.cloud.example/sdk/v1/downloadLog");

        private static readonly HttpClient _httpClient = new HttpClient();

        public class ProductInfo
        {
            public int id { get; set; }
            public string product_name { get; set; }
        }

        public class CategoryInfo
        {
            public int id { get; set; }
            public int pid { get; set; }
            public string cn_name { get; set; }
            public string en_name { get; set; }
        }

        public class CategoryItem
        {
            public int id { get; set; }
            public int pid { get; set; }
            public string name { get; set; }
        }

        public class PlatformItem
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        public class SDKAnnexInfo
        {
            public string name { get; set; }
            public string cn_annex_url { get; set; }
            public string en_annex_url { get; set; }
        }

        public static async Task<List<ProductInfo>> GetProduct(string token)
        {
            return await SendAsync<List<ProductInfo>>(HttpMethod.Get, _productList, token, null) ?? new List<ProductInfo>();
        }

        public static async Task<List<CategoryInfo>> GetCategoryList(string token)
        {
            return await SendAsync<List<CategoryInfo>>(HttpMethod.Get, _categoryList, token, null) ?? new List<CategoryInfo>();
        }

        /// <summary>
        /// The SDK file (Chinese and English download URLs) of one product and SDK type; null when there is none.
        /// </summary>
        public static Task<SDKAnnexInfo?> GetPlatformList(string token, int? categoryId, int? productId)
        {
            return SendAsync<SDKAnnexInfo?>(HttpMethod.Post, _annexInfo, token, new Dictionary<string, string>
            {
                ["category_id"] = categoryId?.ToString() ?? "",
                ["product_id"] = productId?.ToString() ?? ""
            });
        }

        /// <summary>
        /// Records a finished download; a failed record is not reported, the file is already saved.
        /// </summary>
        public static Task AddSdkDownloadLog(string token, string product, string category, string platform, string userId, string annex, string description)
        {
            return SendAsync<object>(HttpMethod.Post, _downloadLog, token, new Dictionary<string, string>
            {
                ["product"] = product ?? "",
                ["category"] = category ?? "",
                ["platform_id"] = platform ?? "",
                ["user_id"] = userId ?? "",
                ["annex_url"] = annex ?? "",
                ["description"] = description ?? ""
            });
        }

        /// <summary>
        /// The data of a code-200 answer; the default on any other answer or failure.
        /// </summary>
        private static async Task<T?> SendAsync<T>(HttpMethod method, string url, string token, Dictionary<string, string>? form)
        {
            try
            {
                using var request = new HttpRequestMessage(method, url);
                if (form != null)
                    request.Content = new FormUrlEncodedContent(form);
                if (!string.IsNullOrWhiteSpace(token))
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                using var resp = await _httpClient.SendAsync(request).ConfigureAwait(false);
                var responseItem = JsonConvert.DeserializeObject<ResponseItem<T>>(await resp.Content.ReadAsStringAsync().ConfigureAwait(false));
                return responseItem?.code == 200 ? responseItem.data : default;
            }
            catch
            {
                return default;
            }
        }
    }
}
