// Stand-in for the vendor's cloud authorization and certification service: authorizedLogin (through
// the gateway, ApiRoute.cs) turns an account token issued by newLogin into a cloud token; userInfo
// reports the user's certification status (0 none, 3 submitted, 1 approved); getRegions serves the
// seeded regions (data/regions.json); updateAuthentication keeps a submission (status 3); the
// reviewers' approval is POST /_admin/approve?userId=... (status 1). Answers have the shape of
// HttpHelpers.ResponseItem: {code, status, msg, data}.
namespace StandIn.Server;

/// <summary>One user's certification, under the names the user-info answer carries.</summary>
public class Certification
{
    public int id { get; set; }
    public string user_id { get; set; } = "";
    public string phone { get; set; } = "";
    public int attest_type { get; set; }
    public string attest_name { get; set; } = "";
    public string id_card { get; set; } = "";
    public string id_card_front_url { get; set; } = "";
    public string id_card_back_url { get; set; } = "";
    public string company_name { get; set; } = "";
    public string company_abbreviation { get; set; } = "";
    public string social_credit_code { get; set; } = "";
    public string business_license_url { get; set; } = "";
    public string province { get; set; } = "";
    public string city { get; set; } = "";
    public string district { get; set; } = "";
    public string address { get; set; } = "";
    public int status { get; set; }
    public long create_time { get; set; }
    public long update_time { get; set; }
    public long examine_time { get; set; }
    public int is_enable { get; set; } = 1;
    public string auth_error { get; set; } = "";
}

public static class AuthorizeApi
{
    /// <summary>The answer shape of the cloud services; the HTTP status follows code.</summary>
    public static IResult Item(object? data, int code = 200, string msg = "ok") =>
        Results.Json(new { code, status = code == 200, msg, data }, ServerState.Json, statusCode: code);

    /// <summary>The user id of the request's bearer cloud token, or null.</summary>
    public static string? CloudUser(ServerState state, HttpRequest request) =>
        state.Use<Dictionary<string, string>, string?>("cloudTokens", tokens => tokens.GetValueOrDefault(ServerState.Bearer(request)));

    public static void MapAuthorize(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        state.Use<Dictionary<string, string>, int>("cloudTokens", _ => 0);
        state.Use<Dictionary<string, Certification>, int>("certifications", _ => 0);
        var regions = state.Seed<System.Text.Json.JsonElement>("regions.json");

        ApiRoute.Add("authorizedLogin", (form, _) =>
        {
            var userId = form["userId"].ToString();
            if (state.Use<Accounts, string?>("accounts", a => a.UserOfToken(form["token"].ToString())) is not { } owner || owner != userId)
                return Item(null, 401, "account token not valid for this user");
            var cloudToken = state.Use<Dictionary<string, string>, string>("cloudTokens", tokens =>
            {
                var token = tokens.FirstOrDefault(t => t.Value == userId).Key ?? ServerState.NewToken();
                tokens[token] = userId;
                return token;
            });
            return Item(new { status = Status(state, userId), cloud_token = cloudToken });
        }, msg => Item(null, 401, msg));

        app.MapGet("/user/v1/user/userInfo", (HttpRequest request) =>
        {
            if (CloudUser(state, request) is not { } userId) return Item(null, 401, "cloud token not valid");
            var phone = state.Use<Accounts, string>("accounts", a => a.Users.GetValueOrDefault(userId)?.Phone ?? "");
            return Item(state.Use<Dictionary<string, Certification>, Certification>("certifications", certs =>
                certs.GetValueOrDefault(userId) ?? new Certification { user_id = userId, phone = phone, is_enable = 0 }));
        });

        app.MapPost("/user/v1/getRegions", () => Item(regions));

        app.MapPost("/apiAdmin/user/v1/user/updateAuthentication", async (HttpRequest request) =>
        {
            if (CloudUser(state, request) is not { } userId) return Item(null, 401, "cloud token not valid");
            var form = await request.ReadFormAsync();
            if (!int.TryParse(form["attest_type"], out var type) || type is not (1 or 2))
                return Item(null, 400, "attest_type must be 1 or 2");
            var phone = state.Use<Accounts, string>("accounts", a => a.Users.GetValueOrDefault(userId)?.Phone ?? "");
            return state.Use<Dictionary<string, Certification>, IResult>("certifications", certs =>
            {
                var now = ServerState.Now();
                certs[userId] = new Certification
                {
                    id = certs.TryGetValue(userId, out var old) ? old.id : certs.Count + 1,
                    user_id = userId, phone = phone, attest_type = type,
                    attest_name = form["attest_name"].ToString(), id_card = form["id_card"].ToString(),
                    id_card_front_url = form["id_card_front_url"].ToString(), id_card_back_url = form["id_card_back_url"].ToString(),
                    company_name = form["company_name"].ToString(), company_abbreviation = form["company_abbreviation"].ToString(),
                    social_credit_code = form["social_credit_code"].ToString(), business_license_url = form["business_license_url"].ToString(),
                    province = form["province"].ToString(), city = form["city"].ToString(),
                    district = form["district"].ToString(), address = form["address"].ToString(),
                    status = 3, create_time = old?.create_time ?? now, update_time = now
                };
                return Item(null);
            });
        });

        app.MapPost("/_admin/approve", (string userId) =>
            state.Use<Dictionary<string, Certification>, IResult>("certifications", certs =>
            {
                if (!certs.TryGetValue(userId, out var cert) || cert.status != 3)
                    return Item(null, 404, "no submission waiting for review");
                cert.status = 1;
                cert.examine_time = ServerState.Now();
                return Item(cert);
            }));
    }

    private static int Status(ServerState state, string userId) =>
        state.Use<Dictionary<string, Certification>, int>("certifications", certs => certs.GetValueOrDefault(userId)?.status ?? 0);
}
