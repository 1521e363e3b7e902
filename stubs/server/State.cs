// Stand-in for the vendor's web services: the state they keep. Every store lives in memory under a
// name; when a state folder is given (--state <dir>), each store is also written to <dir>/<name>.json
// after every change, so tests can read it, and a store whose file is there starts from it, so the
// state outlives a restart. GET /_state/<name> returns the same JSON.
using System.Text.Encodings.Web;
using System.Text.Json;

namespace StandIn.Server;

public sealed class ServerState(string? folder, string dataFolder)
{
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = null,
        WriteIndented = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    private readonly Dictionary<string, object> _stores = [];

    /// <summary>The state folder, or null when state is kept in memory only.</summary>
    public string? Folder { get; } = folder;

    /// <summary>The folder of seed files (stubs/server/data, copied beside the program).</summary>
    public string DataFolder { get; } = dataFolder;

    /// <summary>
    /// Runs <paramref name="work"/> on the store named <paramref name="name"/> (read from the state folder,
    /// or created empty, the first time) under one lock for all stores, then mirrors the store to the state folder.
    /// </summary>
    public T Use<TStore, T>(string name, Func<TStore, T> work) where TStore : new()
    {
        lock (_stores)
        {
            var file = Folder == null ? null : Path.Combine(Folder, name + ".json");
            if (!_stores.TryGetValue(name, out var store))
                _stores[name] = store = File.Exists(file) ? JsonSerializer.Deserialize<TStore>(File.ReadAllText(file), Json)! : new TStore();
            var result = work((TStore)store);
            if (file != null)
                File.WriteAllText(file, JsonSerializer.Serialize(store, Json));
            return result;
        }
    }

    public string? Snapshot(string name)
    {
        lock (_stores)
            return _stores.TryGetValue(name, out var store) ? JsonSerializer.Serialize(store, Json) : null;
    }

    /// <summary>Reads a seed file of the data folder.</summary>
    public T Seed<T>(string file) =>
        JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(DataFolder, file)), Json)!;

    public static string NewToken() => Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    /// <summary>The root URL this request came in on, used for every URL the server hands out.</summary>
    public static string Root(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    /// <summary>The bearer token of a request, without its scheme.</summary>
    public static string Bearer(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : header.Trim();
    }
}
