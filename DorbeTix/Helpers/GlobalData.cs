/*
 * Holds one shared AppConfig for the application. It is loaded lazily from a JSON file at
 * AppConfig.SavePath on first read, and Save or SaveAsync writes it back as indented JSON. The
 * getter uses double-checked locking so that only one thread runs Init, and ServerUrl rewrites
 * request URLs to point at the configured server.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using DorbeTix.Models.BaseConfigs;
using Newtonsoft.Json;

namespace DorbeTix.Helpers
{
    internal class GlobalData : ObservableObject
    {
        private static AppConfig? _appConfig;

        public static AppConfig AppConfig
        {
            get
            {
                if (_appConfig == null)
                {
                    lock (_lock)
                    {
                        // Checked again under the lock because another thread may have finished
                        // Init while this one was waiting.
                        if (_appConfig == null)
                        {
                            Init();
                        }
                        return _appConfig!;
                    }
                }
                return _appConfig;
            }
            set => _appConfig = value;
        }

        public static void Init()
        {
            try
            {
                if (File.Exists(AppConfig.SavePath))
                {
                    string json = File.ReadAllText(AppConfig.SavePath);

                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        _appConfig = JsonConvert.DeserializeObject<AppConfig>(json);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // A missing, blank, unreadable or malformed file, or JSON that deserializes to
                // null, leaves the defaults in place, and a config that was already loaded is kept
                // when a repeat Init fails.
                if (_appConfig == null)
                {
                    _appConfig = new AppConfig();
                }
            }
        }

        public static async Task SaveAsync()
        {
            // Nothing is written if no config was ever loaded or assigned.
            if (_appConfig == null) return;
            try
            {
                var s = JsonConvert.SerializeObject(_appConfig, Formatting.Indented);
                await File.WriteAllTextAsync(AppConfig.SavePath, s);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public static void Save()
        {
            if (_appConfig == null) return;
            try
            {
                var s = JsonConvert.SerializeObject(_appConfig, Formatting.Indented);
                File.WriteAllText(AppConfig.SavePath, s);
            }
            catch (Exception)
            {
                throw;
            }
        }


        private static readonly object _lock = new object();

        /// <summary>
        /// url as it is, or with its scheme and host swapped for AppConfig.Server when that is set, so
        /// every server call can be pointed at another machine.
        /// </summary>
        public static string ServerUrl(string url)
        {
            if (string.IsNullOrEmpty(AppConfig.Server)) return url;
            return AppConfig.Server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }


    }
}
