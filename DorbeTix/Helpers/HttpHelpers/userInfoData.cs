/*
 * Holds the data object of the user-info response, which Json.NET fills inside a ResponseItem
 * wrapper; the login methods take its status and copy it onto the login data they return.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
namespace DorbeTix.Helpers.HttpHelpers;

/// <summary>
/// The property names follow the JSON keys of the user-info response. Only status is read;
/// renaming a property breaks its binding.
/// </summary>
public class userInfoData
{
    public int id { get; set; }
    public string user_id { get; set; }
    public string phone { get; set; }
    public int attest_type { get; set; }
    public string attest_name { get; set; }
    public string id_card { get; set; }
    public string id_card_front_url { get; set; }
    public string id_card_back_url { get; set; }
    public string company_name { get; set; }
    public string company_abbreviation { get; set; }
    public string social_credit_code { get; set; }
    public string business_license_url { get; set; }
    public string token { get; set; }
    public long create_time { get; set; }
    public long login_time { get; set; }
    /// <summary>
    /// Both GetUserInfoAsync and GetUserInfo return this value only when the response has status
    /// true and code 200. AuthorizedLoginAsync and AuthorizedLogin then write it into Data.status.
    /// </summary>
    public int status { get; set; }
    public long examine_time { get; set; }
    public long update_time { get; set; }
    public int is_enable { get; set; }
    public string ip { get; set; }
    public string province { get; set; }
    public string city { get; set; }
    public string district { get; set; }
    public string address { get; set; }
    public string auth_error { get; set; }
}
