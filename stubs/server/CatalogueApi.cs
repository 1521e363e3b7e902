// Stand-in for the vendor's upgrade server: the model catalogue (POST /api/v1/model/modelInfo, from
// data/models.json), the driver packages it names (GET /download/driver/<file>, built from the
// catalogue entry that names the file), the app's version check (POST /api/v1/version/renew, from
// data/version.json, store "version") and the update file it names (GET /download/update/<file>).
// POST /_admin/version sets the version, message and popup flag served. URLs handed out are built
// from the request's own scheme and host. Package contents follow the driver-package contract of
// stubs/winhost/README.md; see README.md.
using System.IO.Compression;
using System.Text;

namespace StandIn.Server;

public class ModelInfo
{
    public string system_name { get; set; } = "";
    public string cn_desc { get; set; } = "";
    public string en_desc { get; set; } = "";
    public string cn_version { get; set; } = "";
    public string en_version { get; set; } = "";
    public string cn_annex_url { get; set; } = "";
    public string en_annex_url { get; set; } = "";
    public string silent_annex_url { get; set; } = "";
}

public class VersionServed
{
    public string version { get; set; } = "";
    public string msg { get; set; } = "";
    public bool show_popup { get; set; }
}

public static class CatalogueApi
{
    public static void MapCatalogue(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        var appKeys = state.Seed<Dictionary<string, string>>("apps.json");
        var models = state.Seed<Dictionary<string, ModelInfo>>("models.json");
        var seedVersion = state.Seed<VersionServed>("version.json");
        state.Use<VersionServed, int>("version", v => { v.version = seedVersion.version; v.msg = seedVersion.msg; v.show_popup = seedVersion.show_popup; return 0; });

        IResult Reply(object? data, int code = 200, string msg = "success") =>
            Results.Json(new { code, msg, data }, ServerState.Json);
        string Absolute(HttpRequest request, string url) => url.StartsWith('/') ? ServerState.Root(request) + url : url;

        app.MapPost("/api/v1/model/modelInfo", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!appKeys.ContainsKey(form["appId"].ToString())) return Reply(null, 400, "unknown appId");
            return Reply(models.ToDictionary(m => m.Key, m => new ModelInfo
            {
                system_name = m.Value.system_name, cn_desc = m.Value.cn_desc, en_desc = m.Value.en_desc,
                cn_version = m.Value.cn_version, en_version = m.Value.en_version,
                cn_annex_url = Absolute(request, m.Value.cn_annex_url), en_annex_url = Absolute(request, m.Value.en_annex_url),
                silent_annex_url = Absolute(request, m.Value.silent_annex_url)
            }));
        });

        app.MapGet("/download/driver/{file}", (string file) =>
        {
            var path = "/download/driver/" + file;
            var entry = models.FirstOrDefault(m => new[] { m.Value.cn_annex_url, m.Value.en_annex_url, m.Value.silent_annex_url }.Contains(path));
            if (entry.Value == null) return Results.NotFound();
            Console.WriteLine($"[download] {path}");
            var version = entry.Value.cn_annex_url == path || entry.Value.silent_annex_url == path ? entry.Value.cn_version : entry.Value.en_version;
            var names = entry.Key.Split('、');
            return file.EndsWith(".zip")
                ? Results.Bytes(DriverPackage(version), "application/zip", file)
                : Results.Bytes(Encoding.UTF8.GetBytes(Installer(names, version)), "application/octet-stream", file);
        });

        app.MapPost("/api/v1/version/renew", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!appKeys.ContainsKey(form["appId"].ToString())) return Reply(null, 400, "unknown appId");
            var served = state.Use<VersionServed, VersionServed>("version", v => new VersionServed { version = v.version, msg = v.msg, show_popup = v.show_popup });
            return Reply(new
            {
                served.version,
                url = $"{ServerState.Root(request)}/download/update/DorbeTix_Setup_{served.version}.exe",
                served.msg,
                served.show_popup
            });
        });

        app.MapGet("/download/update/{file}", (string file) =>
        {
            var version = state.Use<VersionServed, string>("version", v => v.version);
            if (file != $"DorbeTix_Setup_{version}.exe") return Results.NotFound();
            Console.WriteLine($"[download] /download/update/{file}");
            return Results.Bytes(Encoding.UTF8.GetBytes($"Stand-in for the DorbeTix {version} installer.\n"), "application/octet-stream", file);
        });

        app.MapPost("/_admin/version", (string? version, string? msg, string? popup) =>
            Results.Json(state.Use<VersionServed, VersionServed>("version", v =>
            {
                if (version != null) v.version = version;
                if (msg != null) v.msg = msg;
                if (popup != null) v.show_popup = popup is "1" or "true";
                return v;
            }), ServerState.Json));
    }

    /// <summary>A driver package: a zip holding DriverSetup.exe, a 0755 sh script that runs the PATH one.</summary>
    private static byte[] DriverPackage(string version)
    {
        using var memory = new MemoryStream();
        using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
        {
            var entry = zip.CreateEntry("DriverSetup.exe");
            entry.ExternalAttributes = (0x8000 | 0b111_101_101) << 16;
            using var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false)) { NewLine = "\n" };
            writer.WriteLine("#!/bin/sh");
            writer.WriteLine($"DRIVER_VERSION={version} exec DriverSetup.exe \"$@\"");
        }
        return memory.ToArray();
    }

    /// <summary>
    /// An installer "exe": an sh script installing the driver of its first model that is plugged by
    /// USB (winhost state "usb"), under the model's name, on its port; none plugged: the first model on
    /// the first plugged port, else USB001.
    /// </summary>
    private static string Installer(string[] names, string version) =>
        $$"""
        #!/bin/sh
        # Stand-in for the driver installer of {{string.Join(", ", names)}} (driver {{version}}).
        name="{{names[0]}}"; port=
        if [ -f "$WINHOST_DIR/usb" ]; then
          while IFS="$(printf '\t')" read -r n s p rest; do
            [ -z "$port" ] && port=$p
            case "$n" in {{string.Join("|", names.Select(n => $"\"{n}\""))}}) name=$n; port=$p; break;; esac
          done < "$WINHOST_DIR/usb"
        fi
        DRIVER_VERSION={{version}} exec DriverSetup.exe INSTALL USB "$name" "$name" "${port:-USB001}"

        """;
}
