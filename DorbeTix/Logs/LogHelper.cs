/*
 * Writes text to separate log files through log4net, each name getting its own repository with one
 * rolling file appender. Init turns dots in the name into underscores, fills in defaults, builds
 * the repository and caches its logger in logDic under the lock. The Write methods make the same
 * change to the name and look it up in that cache. A name never passed to Init falls back to a
 * logger from log4net's default repository, so Init must run first for output to reach the named
 * file.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DorbeTix.Logs
{
    public class LogHelper
    {
        /// <summary>
        /// 日志字典
        /// </summary>
        private Dictionary<string, ILog> logDic = new Dictionary<string, ILog>();

        /// <summary>
        /// This lock is static and shared by every instance, even though logDic belongs to each
        /// instance. It guards the check-then-add on the dictionary in both Init and GetLog.
        /// </summary>
        private static readonly object _isLock = new object();

        /// <summary>
        /// 创建自定义配置
        /// </summary>
        /// <param name="filesavepath"></param>
        /// <param name="filename"></param>
        /// <param name="logsuffix"></param>
        public void Init(string filesavepath, string filename, string logsuffix = ".log")
        {
            // A null or empty path becomes a folder named Logs, and a null or empty name becomes
            // Default.
            if (string.IsNullOrEmpty(filesavepath))
            {
                filesavepath = "Logs";
            }
            if (string.IsNullOrEmpty(filename))
            {
                filename = "Default";
            }
            lock (_isLock)
            {
                // Dots become underscores so the key matches what the Write methods look up. For
                // example, "app.v1" is keyed as "app_v1" and written to Logs/app_v1.log. A second
                // Init with the same name does nothing.
                if (!logDic.ContainsKey(filename.Replace(".", "_")))
                {
                    CreateLogerInstance(filesavepath, filename.Replace(".", "_"), logsuffix);
                }
            }
        }

        /// <summary>
        /// 创建自定义配置
        /// </summary>
        private ILog CreateLogerInstance(string filesavepath, string filename, string logsuffix)
        {
            //创建布局
            var patternLayout = new PatternLayout("%message% %newline");
            //过滤
            var filter = new LevelMatchFilter
            {
                LevelToMatch = Level.All
            };
            // log4net components apply their set properties only once ActivateOptions has run.
            filter.ActivateOptions();
            //FileAppender
            var FileAppender = new RollingFileAppender
            {
                File = System.IO.Path.Combine(filesavepath, filename + logsuffix),
                ImmediateFlush = true,
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Composite,
                PreserveLogFileNameExtension = false,
                LockingModel = new FileAppender.MinimalLock(),
                Name = filename + "_Appender"
            };
            FileAppender.AddFilter(filter);
            FileAppender.Layout = patternLayout;
            FileAppender.ActivateOptions();
            //基于以上属性的基础上，加入拆分日志相关属性
            FileAppender.MaximumFileSize = "10MB";
            //备份文件的数量，超过此数量的文件，最老的文件将被删除
            FileAppender.MaxSizeRollBackups = 0;
            //true - 创建单个文件，其名称保持恒定;false -  创建多个文件
            FileAppender.StaticLogFileName = true;
            // Each logger name gets its own repository, such as "app_v1_Repository". log4net
            // refuses to create a second repository with the same name, which the ContainsKey
            // check in Init avoids within this instance.
            string RepositoryName = filename + "_Repository";
            //创建新的仓库并将appender添加到当前的仓库
            ILoggerRepository LogRepository = LogManager.CreateRepository(RepositoryName);
            // The appender is attached to the repository root, so every logger taken from this
            // repository writes to this file.
            BasicConfigurator.Configure(LogRepository, FileAppender);
            // The logger comes from the new repository, not the default one, and is cached under
            // the name with dots replaced.
            ILog logRecord = LogManager.GetLogger(RepositoryName, filename);
            logDic.Add(filename, logRecord);
            return logRecord;
        }

        /// <summary>
        /// 获取指定LOG
        /// </summary>
        /// <param name="name"></param>
        private ILog GetLog(string name)
        {
            try
            {
                if (logDic == null)
                {
                    logDic = new Dictionary<string, ILog>();
                }
                lock (_isLock)
                {
                    // For a name Init never saw, a logger from the default repository is cached
                    // and reused; it writes wherever that repository is configured, not to a file
                    // Init created.
                    if (!logDic.ContainsKey(name))
                    {
                        logDic.Add(name, LogManager.GetLogger(name));
                    }
                    return logDic[name];
                }
            }
            catch
            {
                // Any exception during lookup yields the default repository's "Default" logger
                // instead of reaching the caller.
                return LogManager.GetLogger("Default");
            }
        }

        public void WriteDebug(string filename, string text)
        {
            // Uses the same dot-to-underscore change as Init, so "app.v1" finds the logger cached
            // as "app_v1".
            ILog log = GetLog(filename.Replace(".", "_"));
            if (log == null)
            {
                return;
            }
            log.Debug(text);
        }

        public void WriteError(string filename, Exception ex)
        {
            ILog log = GetLog(filename.Replace(".", "_"));
            if (log == null)
            {
                return;
            }
            log.Error(ex);
        }

        public void WriteInfo(string filename, string text)
        {
            ILog log = GetLog(filename.Replace(".", "_"));
            if (log == null)
            {
                return;
            }
            log.Info(text);
        }

        public void WriteWarn(string filename, string text)
        {
            ILog log = GetLog(filename.Replace(".", "_"));
            if (log == null)
            {
                return;
            }
            log.Warn(text);
        }
    }
}
