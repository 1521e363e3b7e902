/*
 * Sets the download folder to Temps/DownloadDirect under the application base directory and
 * creates it during construction when it doesn't exist yet.
 */
namespace DorbeTix.Models.BaseConfigs
{
    public class DownloadConfig
    {
        /// <summary>
        /// Directory
        /// </summary>
        public string DownloadDirect { get; set; }

        public DownloadConfig()
        {
            DownloadDirect = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temps", "DownloadDirect");
            if (!Directory.Exists(DownloadDirect))
            {
                Directory.CreateDirectory(DownloadDirect);
            }
        }
    }
}
