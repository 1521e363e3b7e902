// Stand-in for the vendor's file storage: permanentQnToken (through the gateway, ApiRoute.cs) issues
// an upload token and the URL prefix of the stored files; the upload host POST /qiniu/upload takes
// the multipart form (token, key, file) that stubs/qiniu posts and stores the file under its key (in
// memory, and under <state>/files/<key> when a state folder is given); GET /files/<key> serves it back.
// The upload token is "<id>:<base64url of the upload URL>", so stubs/qiniu learns from the token
// where to post, as no host is configured in the app's code.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.StaticFiles;

namespace StandIn.Server;

public class Upload
{
    public string key { get; set; } = "";
    public string hash { get; set; } = "";
    public long size { get; set; }
    public long time { get; set; }
    [JsonIgnore] public byte[] Bytes { get; set; } = [];
}

public static class UploadApi
{
    public static void MapUpload(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        state.Use<HashSet<string>, int>("uploadTokens", _ => 0);
        state.Use<Dictionary<string, Upload>, int>("uploads", _ => 0);

        ApiRoute.Add("permanentQnToken", (form, request) =>
        {
            var root = ServerState.Root(request);
            var token = ServerState.NewToken() + ":" + Convert.ToBase64String(Encoding.UTF8.GetBytes(root + "/qiniu/upload"))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            state.Use<HashSet<string>, bool>("uploadTokens", tokens => tokens.Add(token));
            return Results.Json(new { Success = true, ResultCode = 0, Reason = "", Data = new { token, url = root + "/files" } }, ServerState.Json);
        }, reason => Results.Json(new { Success = false, ResultCode = 1, Reason = reason, Data = (object?)null }, ServerState.Json));

        app.MapPost("/qiniu/upload", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var key = form["key"].ToString();
            if (!state.Use<HashSet<string>, bool>("uploadTokens", tokens => tokens.Contains(form["token"].ToString())))
                return Results.Json(new { error = "upload token not valid" }, statusCode: 401);
            if (key == "" || form.Files["file"] is not { } file)
                return Results.Json(new { error = "key and file are required" }, statusCode: 400);
            using var memory = new MemoryStream();
            await file.CopyToAsync(memory);
            var upload = new Upload
            {
                key = key, Bytes = memory.ToArray(), size = memory.Length, time = ServerState.Now(),
                hash = Convert.ToHexString(SHA1.HashData(memory.ToArray())).ToLowerInvariant()
            };
            if (state.Folder != null)
            {
                var path = Path.GetFullPath(Path.Combine(state.Folder, "files", key));
                if (!path.StartsWith(Path.GetFullPath(Path.Combine(state.Folder, "files")) + Path.DirectorySeparatorChar))
                    return Results.Json(new { error = "key leaves the file store" }, statusCode: 400);
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                await File.WriteAllBytesAsync(path, upload.Bytes);
            }
            state.Use<Dictionary<string, Upload>, int>("uploads", uploads => { uploads[key] = upload; return 0; });
            return Results.Json(new { upload.hash, upload.key }, ServerState.Json);
        });

        var types = new FileExtensionContentTypeProvider();
        app.MapGet("/files/{**key}", (string key) =>
            state.Use<Dictionary<string, Upload>, Upload?>("uploads", uploads => uploads.GetValueOrDefault(key)) is { } upload
                ? Results.Bytes(state.Folder == null ? upload.Bytes : File.ReadAllBytes(Path.Combine(state.Folder, "files", key)), types.TryGetContentType(key, out var type) ? type : "application/octet-stream")
                : Results.NotFound());
    }
}
