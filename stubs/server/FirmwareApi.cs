// Stand-in for the vendor's firmware service: modelMappingFind maps the model a printer reports to the
// server's model code and its upgrade method (update_type 0 or 1), getPrinterCode answers the newest
// firmware of a model code with its download URL, and /firmware/<file> serves the file. Firmware
// entries are seeded in data/firmware.json, their files in data/firmware/. Both calls are form posts
// answered with HTTP 200 and {code, status, msg, data}; code 404 when nothing matches.
namespace StandIn.Server;

/// <summary>A seeded firmware: the model it is for, its version and its file in data/firmware.</summary>
public record Firmware(string model_name, string model_code, int update_type, string firm_printer_v, string file);

public static class FirmwareApi
{
    public static void MapFirmware(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        var firmware = state.Seed<List<Firmware>>("firmware.json");

        static IResult Reply(object? data, int code = 200, string msg = "ok") =>
            Results.Json(new { code, status = code == 200, msg, data }, ServerState.Json);

        app.MapPost("/api/v1/firmware/modelMappingFind", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var found = firmware.FirstOrDefault(f => string.Equals(f.model_name, form["model_name"].ToString().Trim(), StringComparison.OrdinalIgnoreCase));
            return found == null
                ? Reply(null, 404, $"no firmware for model '{form["model_name"]}' (machine code '{form["model_code"]}')")
                : Reply(new { found.model_code, found.update_type });
        });

        app.MapPost("/api/v1/firmware/getPrinterCode", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var found = form["rev_type"] == "FMW" ? firmware.FirstOrDefault(f => f.model_code == form["model_code"]) : null;
            return found == null
                ? Reply(null, 404, $"no {form["rev_type"]} for model code '{form["model_code"]}'")
                : Reply(new { found.firm_printer_v, file_url = $"{ServerState.Root(request)}/firmware/{Uri.EscapeDataString(found.file)}" });
        });

        app.MapGet("/firmware/{file}", (string file) =>
            firmware.FirstOrDefault(f => f.file == file) is { } found
                ? Results.File(Path.Combine(state.DataFolder, "firmware", found.file), "application/octet-stream")
                : Results.NotFound());
    }
}
