/*
 * Generic envelope for JSON replies: a numeric code, a status flag, a message and typed data.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
namespace DorbeTix.Helpers.HttpHelpers;

public class ResponseItem<T>
{
    public int code { get; set; }

    public bool status { get; set; }

    public string msg { get; set; }

    public T data { get; set; }
}
