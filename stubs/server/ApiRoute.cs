// Stand-in for the vendor's signed form gateway POST /api/apiservice/apiroute. The app posts to this
// one path on several hosts (account sign-in, authorizedLogin, permanentQnToken); the posted `fun`
// field tells the calls apart. Each area registers its funs with ApiRoute.Add.
// Signature rule: SHA-1, lowercase hex, of "k1=v1&k2=v2&..." over every posted field except
// `signature`, plus `appKey` (the key registered for the posted appId in data/apps.json), keys in
// ordinal order.
using System.Security.Cryptography;
using System.Text;

namespace StandIn.Server;

public static class ApiRoute
{
    /// <summary>A fun: its work on the posted form, and the failure answer in the shape its caller reads.</summary>
    public record Fun(Func<IFormCollection, HttpRequest, IResult> Run, Func<string, IResult> Fail);

    private static readonly Dictionary<string, Fun> Funs = [];

    public static void Add(string fun, Func<IFormCollection, HttpRequest, IResult> run, Func<string, IResult> fail) =>
        Funs[fun] = new Fun(run, fail);

    public static void MapApiRoute(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        var appKeys = state.Seed<Dictionary<string, string>>("apps.json");

        app.MapPost("/api/apiservice/apiroute", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!Funs.TryGetValue(form["fun"].ToString(), out var fun))
                return Results.Json(new { Success = "false", ResultCode = "404", Reason = "unknown fun", data = (object?)null },
                    ServerState.Json, statusCode: 404);
            if (!appKeys.TryGetValue(form["appId"].ToString(), out var appKey))
                return fun.Fail("unknown appId");
            if (Sign(form, appKey) != form["signature"].ToString())
                return fun.Fail("signature mismatch");
            return fun.Run(form, request);
        });
    }

    public static string Sign(IFormCollection form, string appKey)
    {
        var pairs = new SortedDictionary<string, string>(StringComparer.Ordinal) { ["appKey"] = appKey };
        foreach (var field in form.Where(f => f.Key != "signature"))
            pairs[field.Key] = field.Value.ToString();
        var content = string.Join("&", pairs.Select(p => $"{p.Key}={p.Value}"));
        return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(content))).ToLowerInvariant();
    }
}
