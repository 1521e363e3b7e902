namespace DorbeTix.Helpers
{
    // PENDING(local printers): skeleton so the app builds; replaced by the real driver download and install.
    public class HttpDown
    {
        public bool HttpDownloadBluetooth(string silentUrl, string com, ref string model) => throw new NotImplementedException();
        public bool HttpDownloadSilent(string silentUrl, string model) => throw new NotImplementedException();
        public Task<bool> HttpDownload(string url) => throw new NotImplementedException();
        public Task<bool> HttpDownloadExe(string url) => throw new NotImplementedException();
        /// <summary>
        /// Downloads the app's update (its installer) into Update/ under the app's folder and starts it
        /// as the shell would; false when the download or the start fails.
        /// </summary>
        public static bool HttpDownloadUpdate(string url)
        {
            try
            {
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update");
                Directory.CreateDirectory(dir);
                var path = Path.Combine(dir, Path.GetFileName(new Uri(url).LocalPath));
                new System.Net.WebClient().DownloadFile(url, path);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = path, UseShellExecute = true });
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static Task<string> HttpDownloadAsync(string url, string dir) => throw new NotImplementedException();
        public static string GetPosFilePath(string dir) => throw new NotImplementedException();
        public Task RunDriverSetupAsAdminAsync(string dir, string driver, string printer, string ip, string port) => throw new NotImplementedException();
        public Task UninstallDriverAsAdminAsync(string dir, string name) => throw new NotImplementedException();
    }
}
