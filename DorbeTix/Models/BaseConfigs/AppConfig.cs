using static DorbeTix.Helpers.PostRequest;

namespace DorbeTix.Models.BaseConfigs
{
    /// <summary>
    /// AppConfig
    /// </summary>
    internal class AppConfig
    {
        /// <summary>
        /// Language（语言）
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Version（版本）
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Versionserver（版本服务器）
        /// </summary>
        public string Versionserver { get; set; }

        /// <summary>
        /// urlserver（URL服务器）
        /// </summary>
        public string? urlserver { get; set; }

        /// <summary>
        /// Msgserver（消息服务器）
        /// </summary>
        public string Msgserver { get; set; }

        /// <summary>
        /// The server every server URL goes to instead of the host it names (GlobalData.ServerUrl); empty keeps the URLs as written.
        /// </summary>
        public string Server { get; set; } = "";

        /// <summary>
        /// Where the LAN search (UDPPrinterSearchService) sends its request, each "host:port".
        /// </summary>
        public string[] PrinterSearchTargets { get; set; } = { "255.255.255.255:3289" };

        /// <summary>
        /// AppKey
        /// </summary>
        public string AppKey = "YOUR_APP_KEY";

        /// <summary>
        /// AppId
        /// </summary>
        public string AppId = "YOUR_APP_ID";

        /// <summary>
        /// DicModelInfo<ModelName, Data>
        /// </summary>
        public Dictionary<string, Data> DicModelInfo = new Dictionary<string, Data>();

        /// <summary>
        /// DicModelInfoSeagull<ModelName, Data>
        /// </summary>
        public Dictionary<string, Data> DicModelInfoSeagull = new Dictionary<string, Data>();

        /// <summary>
        /// Computed once, on first use of the type. Path.Combine keeps the forward slash, so base
        /// directory C:\App\ gives C:\App\Configs/AppConfig.json. A null base directory falls back
        /// to empty, which makes the path relative to the current directory.
        /// </summary>
        public static readonly string SavePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", "Configs/AppConfig.json");
    }
}
