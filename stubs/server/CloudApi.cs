// Stand-in for the vendor's cloud-printing service, as MelteVia calls it: getPushVerifyInfo (a
// user_key and user_secret per user, by cloud token), equipment/list (the user's bound devices, store
// "devices"), and printTask (checks signature = hex(HMAC-SHA256(user_secret, user_key + timestamp))
// and keeps every task in store "printTasks", GET /_state/printTasks). POST /_admin/device binds a
// device to a user, as the vendor's device registration would.
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Mvc;

namespace StandIn.Server;

/// <summary>A bound device, under the names of the device-list answer.</summary>
public class Device
{
    public int id { get; set; }
    public string user_id { get; set; } = "";
    public string equipment_sn { get; set; } = "";
    public long create_time { get; set; }
    public string name { get; set; } = "";
    public string model_name { get; set; } = "";
    public int status { get; set; }
    public long flow_expire_time { get; set; }
    public string surplus_flow { get; set; } = "";
    public int sim_status { get; set; }
    public string network_type { get; set; } = "";
    public long last_online_time { get; set; }
    public string iccid { get; set; } = "";
    public string imei { get; set; } = "";
    public string status_name { get; set; } = "";
    public string sim_status_name { get; set; } = "";
    /// <summary>The device's print command language (ESC, TSPL...).</summary>
    public string command { get; set; } = "";
}

public record PushKey(string user_key, string user_secret);

public record DeviceQuery(int page, int size, string? equipment_sn, string? model_name, string? name);

public record PrintTaskRequest(string? user_key, long timestamp, string? signature, string? equipment_sn, string? content, string? print_type, string? orderNo);

public record PrintTask(int id, string user_id, string equipment_sn, string print_type, string content, string orderNo,
    long timestamp, bool signature_ok, long received, int status = 0, long print_time = 0);

public static class CloudApi
{
    public static void MapCloud(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        state.Use<Dictionary<string, List<Device>>, int>("devices", _ => 0);
        state.Use<Dictionary<string, PushKey>, int>("pushKeys", _ => 0);
        state.Use<List<PrintTask>, int>("printTasks", _ => 0);

        app.MapGet("/apiAdmin/user/v1/equipment/getPushVerifyInfo", (HttpRequest request) =>
            AuthorizeApi.CloudUser(state, request) is not { } userId
                ? AuthorizeApi.Item(null, 401, "cloud token not valid")
                : AuthorizeApi.Item(state.Use<Dictionary<string, PushKey>, PushKey>("pushKeys", keys =>
                    keys.TryGetValue(userId, out var key) ? key
                        : keys[userId] = new PushKey(ServerState.NewToken(), ServerState.NewToken()))));

        // Empty filters (null, "") select everything; numeric filters are not applied.
        app.MapPost("/apiAdmin/user/v1/equipment/list", (HttpRequest request, [FromBody] DeviceQuery? query) =>
        {
            if (AuthorizeApi.CloudUser(state, request) is not { } userId) return AuthorizeApi.Item(null, 401, "cloud token not valid");
            var all = state.Use<Dictionary<string, List<Device>>, List<Device>>("devices", devices =>
                devices.GetValueOrDefault(userId, []).Where(d =>
                    string.IsNullOrEmpty(query?.equipment_sn) || d.equipment_sn.Contains(query.equipment_sn)).Where(d =>
                    string.IsNullOrEmpty(query?.model_name) || d.model_name.Contains(query.model_name)).Where(d =>
                    string.IsNullOrEmpty(query?.name) || d.name.Contains(query.name)).ToList());
            var size = query is { size: > 0 } ? query.size : 10;
            var skip = (Math.Max(query?.page ?? 1, 1) - 1L) * size;
            return AuthorizeApi.Item(new { list = all.Skip((int)Math.Min(skip, all.Count)).Take(size), count = all.Count });
        });

        app.MapPost("/api/v1/printTask", ([FromBody] PrintTaskRequest task) =>
        {
            var (userId, secret) = state.Use<Dictionary<string, PushKey>, (string, string?)>("pushKeys", keys =>
                keys.FirstOrDefault(k => k.Value.user_key == task.user_key) is { Value: { } key } found ? (found.Key, key.user_secret) : ("", null));
            var signatureOk = secret != null && task.signature == Convert.ToHexString(
                HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(task.user_key + task.timestamp))).ToLowerInvariant();
            var id = state.Use<List<PrintTask>, int>("printTasks", tasks =>
            {
                tasks.Add(new PrintTask(tasks.Count + 1, userId, task.equipment_sn ?? "", task.print_type ?? "", task.content ?? "",
                    task.orderNo ?? "", task.timestamp, signatureOk, ServerState.Now()));
                return tasks.Count;
            });
            return signatureOk ? AuthorizeApi.Item(new { task_id = id }) : AuthorizeApi.Item(null, 401, "signature mismatch");
        });

        app.MapPost("/_admin/device", (string userId, string sn, string? command, string? model, string? name) =>
            AuthorizeApi.Item(state.Use<Dictionary<string, List<Device>>, Device>("devices", devices =>
            {
                var list = devices.TryGetValue(userId, out var l) ? l : devices[userId] = [];
                list.RemoveAll(d => d.equipment_sn == sn);
                var device = new Device
                {
                    id = devices.Values.SelectMany(d => d).Select(d => d.id).DefaultIfEmpty().Max() + 1, user_id = userId, equipment_sn = sn, create_time = ServerState.Now(),
                    name = name ?? sn, model_name = model ?? "", command = command ?? "ESC", status = 1
                };
                list.Add(device);
                return device;
            })));
    }
}
