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
        public Task RunDriverSetupAsAdminAsync(string dir, string driver, string printer, string ip, string port) =>
            RunDriverSetupAsync(dir, $"INSTALL NET \"{driver?.Replace("\"", "")}\" \"{printer?.Replace("\"", "")}\" \"{printer?.Replace("\"", "")} TCP/IP Port\" {ip} {port}");
        public Task UninstallDriverAsAdminAsync(string dir, string name) => RunDriverSetupAsync(dir, $"UNINSTALL \"{name?.Replace("\"", "")}\"");

        /// <summary>
        /// Runs dir/DriverSetup.exe elevated (runas exists on Windows only) and waits for it to end.
        /// The folder may be written with Windows separators.
        /// </summary>
        private static async Task RunDriverSetupAsync(string dir, string arguments)
        {
            dir = dir.Replace('\\', Path.DirectorySeparatorChar);
            using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(dir, "DriverSetup.exe"), arguments)
            {
                UseShellExecute = true,
                Verb = OperatingSystem.IsWindows() ? "runas" : "",
                WorkingDirectory = dir,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            });
            await process!.WaitForExitAsync();
        }
    }
}
