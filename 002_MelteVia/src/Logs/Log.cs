using System;
using System.IO;

namespace MelteVia.Logs
{
    public class Log
    {
        private readonly string _logFileName;
        private readonly string _logDirectoryPath = Path.Combine(Program.LocalPath(@"C:\MelteVia\ServiceLogs"));

        public Log()
        {
            if (!Directory.Exists(_logDirectoryPath))
            {
                Directory.CreateDirectory(_logDirectoryPath);
            }

            _logFileName = Path.Combine(_logDirectoryPath, $"{DateTime.Now.ToString("yyyy-MM-dd")}.txt");
        }

        public void LogHelper(string message)
        {
            string logMessage = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} - {message}";
            File.AppendAllText(_logFileName, logMessage + Environment.NewLine);
        }
    }
}
