// Stand-in for the vendor's web services (account, cloud authorization and certification, file
// upload, cloud printing...): see README.md. Start: dotnet run --project stubs/server -- --urls
// http://127.0.0.1:<port> [--state <dir>], or with a single <port> argument. Each area is mapped from
// its own file, one line each.
using StandIn.Server;

var port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : (int?)null;
var builder = WebApplication.CreateBuilder(port != null ? args[1..] : args);
if (port != null) builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
else if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

var stateFolder = builder.Configuration["state"];
if (stateFolder != null) Directory.CreateDirectory(stateFolder);
builder.Services.AddSingleton(new ServerState(stateFolder, Path.Combine(AppContext.BaseDirectory, "data")));

var app = builder.Build();
var state = app.Services.GetRequiredService<ServerState>();
app.MapGet("/_state/{name}", (string name) =>
    state.Snapshot(name) is { } json ? Results.Text(json, "application/json") : Results.NotFound());

app.MapApiRoute();
app.MapAccount();
app.MapAuthorize();
app.MapUpload();
app.MapCloud();
app.MapCloudPrinter();
app.MapCatalogue();
app.MapSdk();
app.MapAfterSales();

app.Run();
