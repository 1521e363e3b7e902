namespace DorbeTix.Helpers
{
    // PENDING(local printers): skeleton so the app builds; replaced by the real driver download and install.
    public class HttpDown
    {
        public bool HttpDownloadBluetooth(string silentUrl, string com, ref string model) => throw new NotImplementedException();
        public bool HttpDownloadSilent(string silentUrl, string model) => throw new NotImplementedException();
        public Task<bool> HttpDownload(string url) => throw new NotImplementedException();
        public Task<bool> HttpDownloadExe(string url) => throw new NotImplementedException();
        public static bool HttpDownloadUpdate(string url) => throw new NotImplementedException();
        /// <summary>
        /// Downloads url into dir (created when missing) under the file name of the URL's path and
        /// returns that name, or "" when the download fails.
        /// </summary>
        public static async Task<string> HttpDownloadAsync(string url, string dir)
        {
            try
            {
                using HttpClient client = new HttpClient();
                byte[] data = await client.GetByteArrayAsync(url);
                string name = Path.GetFileName(Uri.UnescapeDataString(new Uri(url).AbsolutePath));
                Directory.CreateDirectory(dir);
                await File.WriteAllBytesAsync(dir + name, data);
                return name;
            }
            catch (Exception)
            {
                return "";
            }
        }
        public static string GetPosFilePath(string dir) => throw new NotImplementedException();
        public Task RunDriverSetupAsAdminAsync(string dir, string driver, string printer, string ip, string port) => throw new NotImplementedException();
        public Task UninstallDriverAsAdminAsync(string dir, string name) => throw new NotImplementedException();
    }
}
