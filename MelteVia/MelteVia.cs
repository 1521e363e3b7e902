/*
 * Runs as a Windows service that listens on a loopback TCP port and treats each connection's bytes
 * as one job. It cuts each job into BMP images and forwards every image to the cloud print
 * service. Each image is followed by a trailer ";<decimal byte count>;<serial>". Per connection,
 * the worker reads until the peer closes, splits with SplitBmpImages, reads the stored token,
 * fetches the key, secret and device list once, then parses, saves, sizes and forwards each image
 * in DataProcessing.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using MelteVia.Logs;
using System.Net.Http;
using System.Text.Json;
using MelteVia.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace MelteVia
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Host.CreateDefaultBuilder(args)
                .UseWindowsService(options =>
                {
                    options.ServiceName = "MelteVia";
                })
                .ConfigureServices((hostContext, services) =>
                {
                    // Must be assigned before the Worker starts, because ServerInterface reads
                    // this static on every request.
                    ServerInterface.Server = hostContext.Configuration["MELTEVIA_SERVER"];
                    services.AddHostedService<Worker>();
                })
                .Build()
                .Run();
        }

        /// <summary>
        /// MELTEVIA_DIR (environment): when set, C:\MelteVia\A\B is read and written as
        /// $MELTEVIA_DIR/A/B (token file, images, logs); unset keeps the path as written.
        /// </summary>
        public static string LocalPath(string path)
        {
            string dir = Environment.GetEnvironmentVariable("MELTEVIA_DIR");
            // Cuts the fixed prefix by length and rejoins the remaining backslash segments under
            // dir. For example, with dir "/data", C:\MelteVia\CloudToken\CloudToken.txt becomes
            // /data/CloudToken/CloudToken.txt where '/' is the separator. Inputs must start with
            // that prefix; a path shorter than it makes Substring throw.
            return string.IsNullOrEmpty(dir) ? path : Path.Combine(new[] { dir }.Concat(path.Substring(@"C:\MelteVia\".Length).Split('\\')).ToArray());
        }
    }

    /// <summary>
    /// Each accepted connection runs on its own task. Concurrent jobs share only the logger, the
    /// ServerInterface instance and the static image-file lock.
    /// </summary>
    public class Worker : BackgroundService
    {
        private readonly Log _logger;
        private readonly ServerInterface _serverInterface;
        private const int TcpPort = 9119;
        /// <summary>
        /// Read and trimmed again for every connection, so replacing the token file takes effect
        /// without a restart.
        /// </summary>
        private static readonly string StoragePath = Program.LocalPath(@"C:\MelteVia\CloudToken\CloudToken.txt");
        private TcpListener _listener;
        // 多个连接同时处理时，串行写入同一个图像文件
        private static readonly object ImageFileLock = new object();

        public Worker()
        {
            _logger = new Log();
            _serverInterface = new ServerInterface();
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // 数据来自本机打印队列的端口（127.0.0.1:9119），只监听本机
            _listener = new TcpListener(IPAddress.Loopback, TcpPort);
            _listener.Start();
            _logger.LogHelper($"TCP服务已启动，监听端口：{TcpPort}");

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // Accept takes no cancellation token. StopAsync stops the listener, so a
                    // pending accept fails into the catch below and the loop then rechecks the
                    // token.
                    var client = await _listener.AcceptTcpClientAsync();
                    // Not awaited, so the next accept starts at once. HandleClientAsync catches
                    // its own exceptions, so the discarded task never carries a fault out.
                    _ = HandleClientAsync(client, stoppingToken);
                }
                catch (Exception ex)
                {
                    _logger.LogHelper($"接受连接错误: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// 根据 SN 获取设备 command（若未找到返回 null）
        /// </summary>
        public static string GetCommandBySN(List<ServerInterface.DevicesRegistrationReturnList> devices, string sn)
        {
            // The first exact, case-sensitive serial match wins. A null list, a blank serial, no
            // match or a null command all give null, which DataProcessing replaces with "ESC".
            if (devices == null || string.IsNullOrWhiteSpace(sn))
                return null;

            var dev = devices.FirstOrDefault(d => d.equipment_sn == sn);
            return dev?.command;
        } 

        private async Task HandleClientAsync(TcpClient client, CancellationToken stoppingToken)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    byte[] buffer = new byte[8192];
                    int bytesRead;

                    // 读取所有接收到的数据
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, stoppingToken)) > 0)
                    {
                        memoryStream.Write(buffer, 0, bytesRead);
                    }

                    // 检查是否有数据被接收
                    if (memoryStream.Length == 0)
                    {
                        _logger.LogHelper("未接收到任何数据，可能是客户端未发送数据或连接过早关闭。");
                        return;
                    }

                    byte[] allData = memoryStream.ToArray();

                    _logger.LogHelper($"接收到总字节数: {allData.Length}");
                    // With no "BM" in the data the list is empty. Nothing is then forwarded,
                    // though the token, key and device list are still fetched.
                    var bmpList = SplitBmpImages(allData);
                    _logger.LogHelper($"接收到图片数: {bmpList.Count}");

                    // A missing token file throws here, ending the connection in the outer catch
                    // before any image is forwarded.
                    string TOKEN = File.ReadAllText(StoragePath).Trim();
                    (string userKey, string userSecret) = await _serverInterface.GetPushVerifyInfoAsync(TOKEN);
                    _logger.LogHelper($"User Key: {userKey}, User Secret: {(userSecret != null ? "***" : "")}");
                    if (userKey != null && userSecret != null)
                    {
                        // 只查询一次设备列表
                        var devices = await _serverInterface.GetCloudDevicesAsync(1, int.MaxValue, TOKEN);

                        for (int i = 0; i < bmpList.Count; i++)
                        {
                            _logger.LogHelper($"处理第{i + 1}张图片，大小: {bmpList[i].Length}字节");
                            await DataProcessing(bmpList[i], TOKEN, userKey, userSecret, devices);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogHelper($"处理客户端错误: {ex.Message}");
            }
        }

        /// <summary>
        /// Parses one image's trailer, checks the declared size, saves the image, sizes the label
        /// for Y100 serials and forwards the image with the device's command. Every failure is
        /// logged and the image skipped; nothing is thrown to the caller.
        /// </summary>
        private async Task DataProcessing(byte[] allData, string TOKEN, string userKey, string userSecret, List<ServerInterface.DevicesRegistrationReturnList> devices)
        {
            try
            {
                // 提取分隔符
                byte[] separator = new byte[] { (byte)';' };
                int separatorLength = separator.Length;

                // 固定分隔符索引
                List<int> separatorIndices = new List<int>();
                // Finds the last ';', then searches from just before it for the previous one. The
                // image bytes may contain ';' but the serial may not. Example: a 1078-byte BMP
                // followed by ";1078;ABC" gives separators at 1078 and 1083. The image is then
                // bytes 0–1077, the size text is "1078" and the serial is "ABC".
                int searchStart = allData.Length - 1;

                // 查找最后两个 ';'
                for (int i = 0; i < 2; i++)
                {
                    int sep = FindLastIndexOf(allData, separator, searchStart);
                    if (sep == -1)
                    {
                        _logger.LogHelper($"未找到第{i + 1}个分隔符，数据格式不正确。");
                        return;
                    }
                    separatorIndices.Insert(0, sep);
                    searchStart = sep - 1; // 准备查找上一个分隔符
                }

                // 提取图像二进制
                int imageLength = separatorIndices[0];
                byte[] imageData = new byte[imageLength];
                Array.Copy(allData, 0, imageData, 0, imageLength);

                // 提取图像大小字符串
                int startSize = separatorIndices[0] + separatorLength;
                int endSize = separatorIndices[1];
                byte[] sizeBytes = new byte[endSize - startSize];
                Array.Copy(allData, startSize, sizeBytes, 0, endSize - startSize);

                string sizeText = Encoding.ASCII.GetString(sizeBytes);
                // Rejects an empty size field, such as two adjacent ';', or any non-digits. The
                // default style still allows surrounding whitespace and a sign.
                if (!int.TryParse(sizeText, out int imageSize))
                {
                    _logger.LogHelper($"图片数据大小解析失败: {sizeText}");
                    return;
                }

                // 验证图像大小一致性
                if (imageData.Length != imageSize)
                {
                    _logger.LogHelper($"图片大小不匹配: 实际={imageData.Length}, 声明={imageSize}");
                    return;
                }

                // 提取 SN
                int startSN = separatorIndices[1] + separatorLength;
                int totalLength = allData.Length;
                byte[] snBytes = new byte[totalLength - startSN];
                Array.Copy(allData, startSN, snBytes, 0, totalLength - startSN);

                string sn = Encoding.ASCII.GetString(snBytes);

                _logger.LogHelper($"解析元数据成功：图片大小={imageSize}, SN={sn}");

                // 保存图像到本地
                string localDir = Program.LocalPath(@"C:\MelteVia\ServiceImages");
                if (!Directory.Exists(localDir))
                    Directory.CreateDirectory(localDir);

                // Every image overwrites the same file, so only the latest stays on disk. The lock
                // keeps concurrent connections from writing it at the same time.
                string localImagePath = Path.Combine(localDir, "received_image.bmp");
                lock (ImageFileLock) File.WriteAllBytes(localImagePath, imageData);
                _logger.LogHelper($"图像已保存到: {localImagePath}");

                // ------------------ 尝试从图片头解析宽高并换算为 mm ------------------
                string labelWidth = "80";
                string labelHeight = "300";

                if (sn.Contains("Y100"))
                {
                    try
                    {
                        // DPI 注册表路径（容错）
                        string dpiRegistryPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers\" + sn + @"\DsDriver";
                        // 读取 DPI（容错，读取失败返回默认 203）
                        int dpiFromRegistry = ReadDpiFromPrinterRegistry(dpiRegistryPath, "printMaxResolutionSupported", 203);

                        // Example: a 640 × 2400 pixel BMP with zero pels-per-meter at 203 DPI
                        // gives about 80.08 mm × 300.30 mm. These are sent as "80" and "300".
                        var (wpx, hpx, wmm, hmm) = GetBmpDimensionsWithPhysicalSize(imageData, dpiFromRegistry);
                        labelWidth = wmm.ToString("F0");
                        labelHeight = hmm.ToString("F0");

                        _logger.LogHelper($"解析到图像像素：宽={wpx}px, 高={hpx}px；物理尺寸：宽={wmm:F2}mm, 高={hmm:F2}mm (dpiFromRegistry={dpiFromRegistry})");

                    }
                    catch (Exception ex)
                    {
                        _logger.LogHelper($"无法解析 BMP 宽高或物理尺寸: {ex.Message}");
                    }
                }
                // ----------------------------------------------------------------------

                // 查询设备命令并转发
                string command = GetCommandBySN(devices, sn) ?? "ESC";

                // 转发图像到服务器
                bool result = await _serverInterface.ForwardImageToServerHelper(imageData, userKey, userSecret, sn, command, "", labelWidth, labelHeight);
                if (result)
                {
                    _logger.LogHelper("图像已成功转发到服务器");
                }
                else
                {
                    _logger.LogHelper("图像转发到服务器失败");
                }
            }
            catch (Exception ex)
            {
                _logger.LogHelper($"处理客户端错误: {ex.Message}");
            }
        }

        /// <summary>
        /// 按 BMP 标志分割
        /// </summary>
        public static List<byte[]> SplitBmpImages(byte[] allData)
        {
            List<byte[]> result = new List<byte[]>();
            if (allData == null || allData.Length < 2)
                return result;

            // BITMAPFILEHEADER 的 "BM" 标志
            List<int> bmIndices = new List<int>();

            // 查找每张图片开头的 BM
            for (int i = 0; i < allData.Length - 1; i++)
            {
                if (allData[i] == 0x42 && allData[i + 1] == 0x4D) // "BM"
                {
                    bmIndices.Add(i);
                    // When bfSize (offset 2) ends at the ';' of the trailer, skip the whole image, so a "BM" in its pixel data starts no new image.
                    int bfSize = i + 6 <= allData.Length ? BitConverter.ToInt32(allData, i + 2) : 0;
                    // Setting i to start + bfSize − 1 makes the loop's increment resume at that
                    // ';'. Example: "BM" at 0 with bfSize 1078 and a ';' at 1078 resumes scanning
                    // at 1078, past all pixel data.
                    if (bfSize > 2 && bfSize < allData.Length - i && allData[i + bfSize] == (byte)';') i += bfSize - 1;
                }
            }

            if (bmIndices.Count == 0)
                return result;

            // 分割每张图片
            for (int i = 0; i < bmIndices.Count; i++)
            {
                int start = bmIndices[i];
                int end = (i + 1 < bmIndices.Count) ? bmIndices[i + 1] : allData.Length;

                int length = end - start;
                if (length > 0)
                {
                    byte[] bmpImage = new byte[length];
                    Array.Copy(allData, start, bmpImage, 0, length);
                    result.Add(bmpImage);
                }
            }

            return result;
        }

        // 从后向前查找子序列位置
        private int FindLastIndexOf(byte[] data, byte[] pattern, int startIndex)
        {
            if (startIndex >= data.Length)
                startIndex = data.Length - 1;

            for (int i = startIndex; i >= 0; i--)
            {
                bool match = true;
                for (int j = 0; j < pattern.Length; j++)
                {
                    if (i + j >= data.Length || data[i + j] != pattern[j])
                    {
                        match = false;
                        break;
                    }
                }
                if (match) return i;
            }
            return -1;
        }

        /// <summary>
        /// 解析 BMP 头部：返回像素宽高和物理尺寸（mm）
        /// 优先读取文件头中的 XPelsPerMeter / YPelsPerMeter；如果为 0 则使用 fallbackDpi 推算。
        /// 返回 (widthPx, heightPx, widthMm, heightMm)
        /// </summary>
        public static (int widthPx, int heightPx, double widthMm, double heightMm) GetBmpDimensionsWithPhysicalSize(byte[] bmp, double fallbackDpi)
        {
            if (bmp == null || bmp.Length < 46)
                throw new ArgumentException("bmp 数据太短，无法解析 BMP 头。", nameof(bmp));

            // 检查 'BM'
            if (bmp[0] != 0x42 || bmp[1] != 0x4D)
                throw new ArgumentException("数据不是有效的 BMP 文件（缺少 'BM' 标识）。", nameof(bmp));

            // 像素宽/高 (存储为 signed int)
            int widthPx = BitConverter.ToInt32(bmp, 18);
            int heightPxSigned = BitConverter.ToInt32(bmp, 22);
            // A negative height marks a top-down bitmap; only its magnitude matters for size.
            int heightPx = Math.Abs(heightPxSigned);

            // XPelsPerMeter (offset 38) / YPelsPerMeter (offset 42)
            int xPelsPerMeter = 0, yPelsPerMeter = 0;
            if (bmp.Length >= 46)
            {
                xPelsPerMeter = BitConverter.ToInt32(bmp, 38);
                yPelsPerMeter = BitConverter.ToInt32(bmp, 42);
            }

            // 每像素对应的 mm，默认按 fallbackDpi
            double mmPerPxX = (xPelsPerMeter > 0) ? (1000.0 / xPelsPerMeter) : (25.4 / fallbackDpi);
            double mmPerPxY = (yPelsPerMeter > 0) ? (1000.0 / yPelsPerMeter) : (25.4 / fallbackDpi);

            // 计算 mm：px * (mm per px) = mm
            double widthMm = widthPx * mmPerPxX;
            double heightMm = heightPx * mmPerPxY;

            // 验证
            if (widthPx <= 0 || heightPx <= 0)
                throw new ArgumentException($"解析到的宽高不合法，width={widthPx}, height={heightPxSigned}");

            return (widthPx, heightPx, widthMm, heightMm);
        }

        /// <summary>
        /// 从打印机注册表读取分辨率，返回 DPI（整数）
        /// 例如：键 HKEY_LOCAL_MACHINE\".../{sn}/DsDriver" 值 "printMaxResolutionSupported" -> 203
        /// </summary>
        private int ReadDpiFromPrinterRegistry(string registryRelativePath, string valueName = "printMaxResolutionSupported", int defaultDpi = 203)
        {
            try
            {
                // 查 64 位视图
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = baseKey.OpenSubKey(registryRelativePath))
                {
                    if (key == null)
                    {
                        _logger.LogHelper($"注册表键不存在: HKLM\\{registryRelativePath}，使用默认 DPI={defaultDpi}");
                        return defaultDpi;
                    }

                    object v = key.GetValue(valueName);
                    if (v == null)
                    {
                        _logger.LogHelper($"注册表值不存在: {valueName}，使用默认 DPI={defaultDpi}");
                        return defaultDpi;
                    }

                    // 可能类型为 REG_DWORD -> int, 或者为 string
                    if (v is int) return (int)v;
                    if (v is long) return (int)(long)v;
                    if (int.TryParse(v.ToString(), out int parsed)) return parsed;

                    _logger.LogHelper($"无法解析注册表值类型: {valueName}={v}, 使用默认 DPI={defaultDpi}");
                    return defaultDpi;
                }
            }
            catch (Exception ex)
            {
                _logger.LogHelper($"读取注册表 DPI 失败: {ex.Message}，使用默认 DPI={defaultDpi}");
                return defaultDpi;
            }
        }

        /// <summary>
        /// Stops the listener before the base call cancels the token and waits for ExecuteAsync,
        /// which releases the pending accept.
        /// </summary>
        public override async Task StopAsync(CancellationToken stoppingToken)
        {
            _listener.Stop();
            await base.StopAsync(stoppingToken);
        }
    }
}
