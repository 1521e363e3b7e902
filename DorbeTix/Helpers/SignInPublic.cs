using DorbeTix.Helpers.HttpHelpers;
using System.Text.RegularExpressions;

namespace DorbeTix.Helpers
{
    /// <summary>
    /// The signed-in account (static, empty until a login succeeds) and the signing rules of the
    /// account gateway: form fields sorted by name, joined as k=v&amp;k=v with appKey, SHA-1 in lowercase hex.
    /// </summary>
    public class SignInPublic
    {
        /// <summary>
        /// The account gateway every account request (login, user info, codes, register, reset) is posted to.
        /// </summary>
        public static string GeturlRegister => GlobalData.ServerUrl("https://account.example/api/apiservice/apiroute");

        public static string userId = "";
        public static string userName = "";
        public static string token = "";
        public static string head_pic = "";
        public static string phone = "";
        public static string email = "";
        public static bool IsLogin;
        /// <summary>
        /// Set after the first failed request, so only later network errors are shown.
        /// </summary>
        public static bool IShttp;

        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public static string GettimeStamp(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeSeconds().ToString();
        }

        /// <summary>
        /// k1=v1&amp;k2=v2... in the dictionary's order (a SortedDictionary gives it by key).
        /// </summary>
        public static string GetSignContent(IDictionary<string, string> parameters)
        {
            return string.Join("&", parameters.Select(p => $"{p.Key}={p.Value}"));
        }

        public static string SHA(string content)
        {
            return AuthorizeHelper.ComputeSHA1Hash(content);
        }

        public static bool IsEmail(string account)
        {
            return account != null && Regex.IsMatch(account, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }

        /// <summary>
        /// A mainland mobile number: 11 digits starting with 1.
        /// </summary>
        public bool IsPhoneNumber(string account)
        {
            return account != null && Regex.IsMatch(account, @"^1[3-9]\d{9}$");
        }
    }
}
