/*
 * Upload-token reply: an envelope with a success flag, result code and reason around the token and
 * url; the token helpers read only Data.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
namespace DorbeTix.Helpers.HttpHelpers;

public class SevenCowCloudTokenData
{
    public string token { get; set; }

    public string url { get; set; }
}

public class SevenCowCloudTokenRegistrationReturn
{
    public bool Success { get; set; }
    public int ResultCode { get; set; }
    public string Reason { get; set; }
    public SevenCowCloudTokenData Data { get; set; }
}
