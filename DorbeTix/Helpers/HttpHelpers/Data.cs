/*
 * Login reply payload; AuthorizedLogin replaces status with the user-info lookup's result.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
namespace DorbeTix.Helpers.HttpHelpers;

public class Data
{
    public int status { get; set; }

    public string cloud_token { get; set; }
}
