/*
 * Appends timestamped lines to one text file per local day under the service log folder, which is
 * created on construction. The static lock serializes writes from every Log instance and
 * connection.
 */
using System;
using System.IO;

namespace MelteVia.Logs
{
    public class Log
    {
        // 每条日志写入当天的文件
        private string _logFileName => Path.Combine(_logDirectoryPath, $"{DateTime.Now.ToString("yyyy-MM-dd")}.txt");
        // 各实例、各连接的日志写入同一个文件，逐条写入
        private static readonly object FileLock = new object();
        private readonly string _logDirectoryPath = Path.Combine(Program.LocalPath(@"C:\MelteVia\ServiceLogs"));

        public Log()
        {
            if (!Directory.Exists(_logDirectoryPath))
            {
                Directory.CreateDirectory(_logDirectoryPath);
            }
        }

        public void LogHelper(string message)
        {
            string logMessage = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} - {message}";
            // The file name is recomputed on each call, so a message logged after midnight goes to
            // the next day's file.
            lock (FileLock) File.AppendAllText(_logFileName, logMessage + Environment.NewLine);
        }
    }
}
