// Stand-in for the vendor's after-sales service (the After-sales and Feedback pages): printer models
// and their product class (middle class), the service outlets of a class with their provinces (all
// from data/aftersales.json), and feedback (suggestions), kept as posted (store "suggestions"). Also
// the billing stand-in of the remote install service: an order per user (store "orders") that stays
// unpaid; only POST /_admin/paid?order=<order_no> (a test's own call) marks it paid.
// Answers: {code, status, msg, data}.
using System.Text.RegularExpressions;

namespace StandIn.Server;

public class AfterSalesCatalogue
{
    /// <summary>Model name → its product classes (middle-class codes).</summary>
    public Dictionary<string, List<string>> models { get; set; } = [];
    /// <summary>Middle-class code → the outlets serving it.</summary>
    public Dictionary<string, List<Outlet>> outlets { get; set; } = [];
}

public record Outlet(string id, string name, string principal, string phone, string address, string province);

public class Suggestion
{
    public string name { get; set; } = "";
    public string phone { get; set; } = "";
    public string company_name { get; set; } = "";
    public string project_count { get; set; } = "";
    public string content { get; set; } = "";
    public string image_url { get; set; } = "";
    public string video_url { get; set; } = "";
    public string attachment_url { get; set; } = "";
    public long time { get; set; }
}

public class Order
{
    public string order_no { get; set; } = "";
    public string user_id { get; set; } = "";
    public bool paid { get; set; }
}

public static class AfterSalesApi
{
    public static void MapAfterSales(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        var catalogue = state.Seed<AfterSalesCatalogue>("aftersales.json");
        state.Use<List<Suggestion>, int>("suggestions", _ => 0);
        state.Use<Dictionary<string, Order>, int>("orders", _ => 0);

        app.MapGet("/api/v1/wx/models", () => AuthorizeApi.Item(catalogue.models.Keys));

        app.MapGet("/api/v1/wx/middleClass", (string? model) =>
            AuthorizeApi.Item(catalogue.models.GetValueOrDefault(model ?? "") ?? []));

        app.MapGet("/api/v1/wx/list", (string? code) =>
            AuthorizeApi.Item(catalogue.outlets.GetValueOrDefault(code ?? "") ?? []));

        app.MapPost("/api/v1/suggestion/add", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (form["name"].ToString() == "" || form["phone"].ToString() == "" || form["content"].ToString() == "")
                return AuthorizeApi.Item(null, 400, "name, phone and content are required");
            // A mobile number (11 digits from 13) or a landline with its area code (from 0).
            if (!Regex.IsMatch(form["phone"].ToString(), @"^(1[3-9]\d{9}|0\d{9,11})$"))
                return AuthorizeApi.Item(null, 400, "phone: The value is not a phone number or telephone type.");
            var suggestion = new Suggestion
            {
                name = form["name"].ToString(), phone = form["phone"].ToString(), company_name = form["company_name"].ToString(),
                project_count = form["project_count"].ToString(), content = form["content"].ToString(),
                image_url = form["image_url"].ToString(), video_url = form["video_url"].ToString(),
                attachment_url = form["attachment_url"].ToString(), time = ServerState.Now()
            };
            state.Use<List<Suggestion>, int>("suggestions", list => { list.Add(suggestion); return list.Count; });
            return AuthorizeApi.Item(null);
        });

        app.MapPost("/api/v1/pay/remoteInstallOrder", async (HttpRequest request) =>
        {
            var userId = (await request.ReadFormAsync())["user_id"].ToString();
            return AuthorizeApi.Item(state.Use<Dictionary<string, Order>, Order>("orders", orders =>
            {
                if (orders.Values.FirstOrDefault(o => o.user_id == userId) is { } order) return order;
                order = new Order { order_no = $"RI{orders.Count + 1:D6}", user_id = userId };
                return orders[order.order_no] = order;
            }));
        });

        app.MapPost("/_admin/paid", (string order) =>
            state.Use<Dictionary<string, Order>, IResult>("orders", orders =>
            {
                if (!orders.TryGetValue(order, out var found)) return AuthorizeApi.Item(null, 404, "no such order");
                found.paid = true;
                return AuthorizeApi.Item(found);
            }));
    }
}
