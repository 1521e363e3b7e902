using System.Diagnostics;
using System.IO.Compression;

namespace DorbeTix.Helpers
{
    public class HttpDown
    {
        /// <summary>
        /// Installs the silent package for model on the Bluetooth printer's COM port, as HttpDownloadSilent does on USB.
        /// </summary>
        public bool HttpDownloadBluetooth(string silentUrl, string com, ref string model)
        {
            return RunSetup(silentUrl, $"INSTALL USB \"{model}\" \"{model}\" {com}");
        }

        /// <summary>
        /// Installs the silent package for model on the USB port its printer is plugged into (the native list), or on
        /// USB001, Windows' first USB port, when none of that model is plugged. Driver and printer take the model's name.
        /// </summary>
        public bool HttpDownloadSilent(string silentUrl, string model)
        {
            string port = DALNERIXPrinter.UsbDevices()
                .FirstOrDefault(r => PublicHelper.DriverMatch(model) == PublicHelper.ModelMatch(r[0]))?[2] ?? "USB001";
            return RunSetup(silentUrl, $"INSTALL USB \"{model}\" \"{model}\" {port}");
        }

        /// <summary>
        /// A zip package without silent install: its DriverSetup.exe is started with no arguments, for the user to go
        /// through; true when it ends with 0.
        /// </summary>
        public async Task<bool> HttpDownload(string url)
        {
            return await Task.Run(() => RunSetup(url, ""));
        }

        /// <summary>
        /// An installer program: downloaded and run as the user would open it; true when it ends with 0.
        /// </summary>
        public async Task<bool> HttpDownloadExe(string url)
        {
            return await Task.Run(() =>
            {
                try
                {
                    string file = Download(url);
                    if (!OperatingSystem.IsWindows())
                    {
                        // A downloaded file carries no mode; the installer must be executable to start.
                        File.SetUnixFileMode(file, File.GetUnixFileMode(file) | UnixFileMode.UserExecute);
                    }
                    return Run(file, "");
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }
        /// <summary>
        /// Downloads the app's update (its installer) into Update/ under the app's folder and starts it
        /// as the shell would; false when the download or the start fails.
        /// </summary>
        public static bool HttpDownloadUpdate(string url)
        {
            try
            {
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update") + Path.DirectorySeparatorChar;
                var name = Task.Run(() => HttpDownloadAsync(url, dir)).GetAwaiter().GetResult();
                if (name == "") return false;
                Process.Start(new ProcessStartInfo { FileName = dir + name, UseShellExecute = true });
                return true;
            }
            catch
            {
                return false;
            }
        }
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
        /// <summary>
        /// The folder holding DriverSetup.exe among the packages unpacked under dir, the one unpacked last; null when
        /// there is none.
        /// </summary>
        public static string GetPosFilePath(string dir)
        {
            return Directory.Exists(dir)
                ? Directory.GetFiles(dir, "DriverSetup.exe", SearchOption.AllDirectories).Select(Path.GetDirectoryName)
                    .OrderByDescending(Directory.GetLastWriteTimeUtc).FirstOrDefault()
                : null;
        }

        /// <summary>
        /// Saves url into BaseDirectory\Test and returns the file; a zip is unpacked into the folder of its name, emptied
        /// first, and that folder is returned.
        /// </summary>
        private static string Download(string url)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory + "Test" + Path.DirectorySeparatorChar;
            string name = Task.Run(() => HttpDownloadAsync(GlobalData.ServerUrl(url), dir)).GetAwaiter().GetResult();
            if (name == "")
            {
                throw new HttpRequestException("download failed: " + url);
            }
            string file = dir + name;
            if (!file.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                return file;
            }
            string folder = Path.Combine(dir, Path.GetFileNameWithoutExtension(file));
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            // System.IO.Compression keeps the entries' Unix modes, so DriverSetup.exe stays executable.
            ZipFile.ExtractToDirectory(file, folder);
            return folder;
        }

        /// <summary>
        /// Downloads and unpacks the zip package at url and runs its DriverSetup.exe; false when any step fails.
        /// </summary>
        private static bool RunSetup(string url, string arguments)
        {
            try
            {
                return Run(Path.Combine(GetPosFilePath(Download(url)), "DriverSetup.exe"), arguments);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool Run(string file, string arguments)
        {
            using var process = Start(file, arguments, false);
            process.WaitForExit();
            return process.ExitCode == 0;
        }

        /// <summary>
        /// Starts file in its own folder; as admin it runs elevated (runas exists on Windows only) and hidden.
        /// </summary>
        private static Process Start(string file, string arguments, bool admin)
        {
            return Process.Start(new ProcessStartInfo
            {
                FileName = file,
                Arguments = arguments,
                WorkingDirectory = Path.GetDirectoryName(file),
                UseShellExecute = true,
                CreateNoWindow = true,
                Verb = admin && OperatingSystem.IsWindows() ? "runas" : "",
                WindowStyle = admin ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal,
            })!;
        }
        public Task RunDriverSetupAsAdminAsync(string dir, string driver, string printer, string ip, string port) =>
            RunDriverSetupAsync(dir, $"INSTALL NET \"{driver?.Replace("\"", "")}\" \"{printer?.Replace("\"", "")}\" \"{printer?.Replace("\"", "")} TCP/IP Port\" {ip} {port}");
        public Task UninstallDriverAsAdminAsync(string dir, string name) => RunDriverSetupAsync(dir, $"UNINSTALL \"{name?.Replace("\"", "")}\"");

        /// <summary>
        /// Runs dir/DriverSetup.exe as admin and waits for it to end. The folder may be written with Windows separators.
        /// </summary>
        private static async Task RunDriverSetupAsync(string dir, string arguments)
        {
            using var process = Start(Path.Combine(dir.Replace('\\', Path.DirectorySeparatorChar), "DriverSetup.exe"), arguments, true);
            await process.WaitForExitAsync();
        }
    }
}
