// Stand-in for the Qiniu upload SDK (not served by NuGet): only what AuthorizeHelper.ImageUpload(Async)
// calls, `new FormUploader(new Config()).UploadFile(localFile, key, token, null)` and the result's
// Code and Text. It posts the file as a multipart form (token, key, file) to the upload URL carried in
// the upload token that stubs/server issues ("<id>:<base64url of the upload URL>", fun
// permanentQnToken), since the app's Config names no host.
using System.Net.Http.Headers;
using System.Text;

namespace Qiniu.Storage;

/// <summary>Upload settings; the app sets none.</summary>
public class Config
{
}

/// <summary>The answer of an upload: the HTTP status code and the body text.</summary>
public class UploadResult
{
    public int Code { get; set; }
    public string Text { get; set; } = "";
}

public class FormUploader(Config config)
{
    private static readonly HttpClient Client = new();

    public Config Config { get; } = config;

    /// <summary>Posts <paramref name="localFile"/> under <paramref name="key"/>; blocks until the host answers.</summary>
    public UploadResult UploadFile(string localFile, string key, string token, object? extra)
    {
        using var form = new MultipartFormDataContent
        {
            { new StringContent(token), "token" },
            { new StringContent(key), "key" }
        };
        var file = new ByteArrayContent(File.ReadAllBytes(localFile));
        file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        form.Add(file, "file", Path.GetFileName(localFile));
        using var response = Client.Send(new HttpRequestMessage(HttpMethod.Post, UploadUrl(token)) { Content = form });
        using var reader = new StreamReader(response.Content.ReadAsStream());
        return new UploadResult { Code = (int)response.StatusCode, Text = reader.ReadToEnd() };
    }

    private static string UploadUrl(string token)
    {
        var part = token[(token.LastIndexOf(':') + 1)..].Replace('-', '+').Replace('_', '/');
        return Encoding.UTF8.GetString(Convert.FromBase64String(part.PadRight(part.Length + (4 - part.Length % 4) % 4, '=')));
    }
}
