namespace DorbeTix.Helpers.HttpHelpers
{
    // PENDING(SDK download): skeleton so the app builds.
    public class SDKDownHelper
    {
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

        public static Task<List<ProductInfo>?> GetProduct(string token) => throw new NotImplementedException();
        public static Task<List<CategoryInfo>?> GetCategoryList(string token) => throw new NotImplementedException();
        public static Task<SDKAnnexInfo?> GetPlatformList(string token, int? categoryId, int? productId) => throw new NotImplementedException();
        public static Task AddSdkDownloadLog(string token, string product, string category, string platform, string userId, string annex, string description) => throw new NotImplementedException();
    }
}
