using DorbeTix.Models;

namespace DorbeTix.Helpers.HttpHelpers
{
    // PENDING(after-sales): skeleton so the app builds.
    public class HttpHelper
    {
        public static Task<List<string>> GetModels() => throw new NotImplementedException();
        public static Task<List<string>> GetMiddleClassByModel(string model) => throw new NotImplementedException();
        public static Task<List<ServiceOutlet>> GetWXList(string code) => throw new NotImplementedException();
        public static Task<string?> AddSuggestion(string name, string phone, string companyName, int projectCount, string content, string imageUrl, string videoUrl, string attachmentUrl) => throw new NotImplementedException();
    }
}
