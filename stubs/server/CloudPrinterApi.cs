// Stand-in for the vendor's cloud-device service as the desktop app calls it (Bearer cloud token, JSON
// bodies, answers {code,status,msg,data}): bind devices (equipment/add; a serial bound anywhere, or a
// name the user already gave, is refused), unbind, print a self-test page (a task for the device),
// print records of a device and cancel its pending tasks. Tasks are the "printTasks" store that
// MelteVia's printTask fills too (status 0 pending, 1 printed, 2 cancelled). A bound device's model and
// command come from the seeded equipment.json (first entry whose sn_prefix starts the serial).
using Microsoft.AspNetCore.Mvc;

namespace StandIn.Server;

public record AddEquipment(string? name, string? equipment_sn, string? equipment_secret);

public record EquipmentRequest(int page, int size, string? equipment_sn);

public record EquipmentModel(string sn_prefix, string model_name, string command);

public static class CloudPrinterApi
{
    public static void MapCloudPrinter(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        var models = state.Seed<List<EquipmentModel>>("equipment.json");
        const string api = "/apiAdmin/user/v1/equipment/";

        app.MapPost(api + "add", (HttpRequest request, [FromBody] List<AddEquipment> items) =>
            AuthorizeApi.CloudUser(state, request) is not { } userId ? AuthorizeApi.Item(null, 401, "cloud token not valid")
                : state.Use<Dictionary<string, List<Device>>, IResult>("devices", devices =>
                {
                    var mine = devices.TryGetValue(userId, out var l) ? l : devices[userId] = [];
                    foreach (var item in items)
                    {
                        if (string.IsNullOrEmpty(item.equipment_sn) || string.IsNullOrEmpty(item.name))
                            return AuthorizeApi.Item(null, 400, "equipment_sn and name are required");
                        if (devices.Values.Any(d => d.Any(x => x.equipment_sn == item.equipment_sn)))
                            return AuthorizeApi.Item(null, 400, $"device {item.equipment_sn} is already bound");
                        if (mine.Any(d => d.name == item.name))
                            return AuthorizeApi.Item(null, 400, $"name {item.name} is already used");
                        var model = models.First(m => item.equipment_sn.StartsWith(m.sn_prefix));
                        mine.Add(new Device
                        {
                            id = devices.Values.SelectMany(d => d).Select(d => d.id).DefaultIfEmpty().Max() + 1, user_id = userId,
                            equipment_sn = item.equipment_sn, create_time = ServerState.Now(), name = item.name,
                            model_name = model.model_name, command = model.command, status = 1
                        });
                    }
                    return AuthorizeApi.Item(null);
                }));

        app.MapPost(api + "unbind", (HttpRequest request, [FromBody] EquipmentRequest body) =>
            OwnDevice(state, request, body, userId => state.Use<Dictionary<string, List<Device>>, IResult>("devices", devices =>
                AuthorizeApi.Item(new { count = devices[userId].RemoveAll(d => d.equipment_sn == body.equipment_sn) }))));

        app.MapPost(api + "printSelfTest", (HttpRequest request, [FromBody] EquipmentRequest body) =>
            OwnDevice(state, request, body, userId =>
            {
                var command = state.Use<Dictionary<string, List<Device>>, string>("devices", d => d[userId].First(x => x.equipment_sn == body.equipment_sn).command);
                return AuthorizeApi.Item(new
                {
                    task_id = state.Use<List<PrintTask>, int>("printTasks", tasks =>
                    {
                        var now = ServerState.Now();
                        tasks.Add(new PrintTask(tasks.Count + 1, userId, body.equipment_sn!, command, "SELFTEST", "", now, true, now));
                        return tasks.Count;
                    })
                });
            }));

        // Newest first, accepted tasks only (a task with a wrong signature was refused).
        app.MapPost(api + "printRecord", (HttpRequest request, [FromBody] EquipmentRequest body) =>
            OwnDevice(state, request, body, userId => state.Use<List<PrintTask>, IResult>("printTasks", tasks =>
            {
                var all = tasks.Where(t => t.user_id == userId && t.equipment_sn == body.equipment_sn && t.signature_ok).Reverse().ToList();
                var size = body.size > 0 ? body.size : 10;
                var page = all.Skip((Math.Max(body.page, 1) - 1) * size).Take(size);
                return AuthorizeApi.Item(new
                {
                    list = page.Select(t => new { t.id, print_id = t.id.ToString(), t.content, t.status, create_time = t.received, t.print_time }),
                    count = all.Count
                });
            })));

        app.MapPost(api + "cancelTask", (HttpRequest request, [FromBody] EquipmentRequest body) =>
            OwnDevice(state, request, body, userId => state.Use<List<PrintTask>, IResult>("printTasks", tasks =>
            {
                var count = 0;
                for (var i = 0; i < tasks.Count; i++)
                    if (tasks[i].user_id == userId && tasks[i].equipment_sn == body.equipment_sn && tasks[i].status == 0)
                    {
                        tasks[i] = tasks[i] with { status = 2 };
                        count++;
                    }
                return AuthorizeApi.Item(new { count });
            })));
    }

    /// <summary>Runs <paramref name="work"/> with the user id when the token is valid and the device is bound to that user.</summary>
    private static IResult OwnDevice(ServerState state, HttpRequest request, EquipmentRequest body, Func<string, IResult> work)
    {
        if (AuthorizeApi.CloudUser(state, request) is not { } userId) return AuthorizeApi.Item(null, 401, "cloud token not valid");
        var bound = state.Use<Dictionary<string, List<Device>>, bool>("devices", devices =>
            devices.GetValueOrDefault(userId, []).Any(d => d.equipment_sn == body.equipment_sn));
        return bound ? work(userId) : AuthorizeApi.Item(null, 404, $"device {body.equipment_sn} is not bound to this user");
    }
}
