// Stand-in for the vendor's SDK catalogue (the SDK download page): products and SDK types from
// data/sdk.json, the SDK file of a product and type (its files served from data/sdk/), and the
// download log, kept as posted (store "sdkDownloads"). The caller is the signed-in account: its
// account token (issued by newLogin) as a Bearer token. Answers: {code, status, msg, data}.
namespace StandIn.Server;

/// <summary>
/// Serves an SDK catalogue read once from sdk.json: list and annexInfo calls are refused unless the
/// Bearer token resolves to an account, and annexInfo compares form ids as strings, giving null
/// data when none match. Files need no token but must be named by an annex and exist under
/// data/sdk. downloadLog requires a description and appends the form, account and time to
/// sdkDownloads.
/// </summary>
public class SdkCatalogue
{
    public List<SdkProduct> products { get; set; } = [];
    public List<SdkCategory> categories { get; set; } = [];
    public List<SdkAnnex> annexes { get; set; } = [];
}

public record SdkProduct(int id, string product_name);
public record SdkCategory(int id, int pid, string? cn_name, string? en_name);
/// <summary>The SDK file of one product and SDK type: file names under data/sdk/, Chinese and English.</summary>
public record SdkAnnex(int product_id, int category_id, string name, string cn_file, string en_file);

public class SdkDownload
{
    public string account { get; set; } = "";
    public string user_id { get; set; } = "";
    public string product { get; set; } = "";
    public string category { get; set; } = "";
    public string platform_id { get; set; } = "";
    public string annex_url { get; set; } = "";
    public string description { get; set; } = "";
    public long time { get; set; }
}

public static class SdkApi
{
    public static void MapSdk(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        var catalogue = state.Seed<SdkCatalogue>("sdk.json");
        var files = Path.Combine(state.DataFolder, "sdk");
        state.Use<List<SdkDownload>, int>("sdkDownloads", _ => 0);

        string? Account(HttpRequest request) =>
            state.Use<Accounts, string?>("accounts", a => a.UserOfToken(ServerState.Bearer(request)));
        IResult NotSignedIn() => AuthorizeApi.Item(null, 401, "account token not valid");

        app.MapGet("/sdk/v1/productList", (HttpRequest request) =>
            Account(request) == null ? NotSignedIn() : AuthorizeApi.Item(catalogue.products));

        app.MapGet("/sdk/v1/categoryList", (HttpRequest request) =>
            Account(request) == null ? NotSignedIn() : AuthorizeApi.Item(catalogue.categories));

        app.MapPost("/sdk/v1/annexInfo", async (HttpRequest request) =>
        {
            if (Account(request) == null) return NotSignedIn();
            var form = await request.ReadFormAsync();
            var annex = catalogue.annexes.FirstOrDefault(a =>
                a.product_id.ToString() == form["product_id"].ToString() && a.category_id.ToString() == form["category_id"].ToString());
            var root = ServerState.Root(request) + "/sdk/files/";
            return AuthorizeApi.Item(annex == null ? null : new
            {
                annex.name,
                cn_annex_url = root + Uri.EscapeDataString(annex.cn_file),
                en_annex_url = root + Uri.EscapeDataString(annex.en_file)
            });
        });

        app.MapGet("/sdk/files/{name}", (string name) =>
            catalogue.annexes.Any(a => a.cn_file == name || a.en_file == name) && File.Exists(Path.Combine(files, name))
                ? Results.File(Path.Combine(files, name), "application/octet-stream")
                : Results.NotFound());

        app.MapPost("/sdk/v1/downloadLog", async (HttpRequest request) =>
        {
            if (Account(request) is not { } account) return NotSignedIn();
            var form = await request.ReadFormAsync();
            if (form["description"].ToString() == "") return AuthorizeApi.Item(null, 400, "description is required");
            var entry = new SdkDownload
            {
                account = account, user_id = form["user_id"].ToString(), product = form["product"].ToString(),
                category = form["category"].ToString(), platform_id = form["platform_id"].ToString(),
                annex_url = form["annex_url"].ToString(), description = form["description"].ToString(), time = ServerState.Now()
            };
            state.Use<List<SdkDownload>, int>("sdkDownloads", log => { log.Add(entry); return log.Count; });
            return AuthorizeApi.Item(null);
        });
    }
}
