using System;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;

namespace XamarinLibrary.Logs
{
    /// <summary>
    /// The app's log, kept with NLog in /data/data/ru.melrera.DrameTo/logs/tklstlogs.csv (one CSV line per entry:
    /// time, level, message, exception). Above 1 MB the file moves to logs/archives/, which keeps the last 5.
    /// These are the files the support e-mail attaches. Off the device the Android folder is the one that
    /// Platform.AppDataPath maps it to.
    /// </summary>
    public class LoggingService : ILoggingService
    {
        public const string LogFile = "/data/data/ru.melrera.DrameTo/logs/tklstlogs.csv";
        public const string ArchiveFolder = "/data/data/ru.melrera.DrameTo/logs/archives";

        readonly Logger _logger;

        public LoggingService(string loggerName)
        {
            var csv = new CsvLayout
            {
                Delimiter = CsvColumnDelimiterMode.Semicolon,
                WithHeader = true,
            };
            csv.Columns.Add(new CsvColumn("time", "${date:format=yyyy-MM-dd HH\\:mm\\:ss.fff}"));
            csv.Columns.Add(new CsvColumn("level", "${level:uppercase=true}"));
            csv.Columns.Add(new CsvColumn("message", "${message}"));
            csv.Columns.Add(new CsvColumn("exception", "${exception:format=ToString}"));

            var file = new FileTarget(loggerName)
            {
                FileName = Platform.AppDataPath.Map(LogFile),
                ArchiveFileName = Platform.AppDataPath.Map(ArchiveFolder + "/tklstlogs.{#}.csv"),
                ArchiveAboveSize = 1024 * 1024,
                MaxArchiveFiles = 5,
                Layout = csv,
                KeepFileOpen = false,
            };

            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Info, LogLevel.Fatal, file, loggerName);
            var factory = new LogFactory { Configuration = config };
            _logger = factory.GetLogger(loggerName);
        }

        public bool Info(string message)
        {
            _logger.Info(message);
            return _logger.IsInfoEnabled;
        }

        public bool Warn(string message)
        {
            _logger.Warn(message);
            return _logger.IsWarnEnabled;
        }

        public bool Error(string message)
        {
            _logger.Error(message);
            return _logger.IsErrorEnabled;
        }

        public bool Fatal(Exception exception, string message)
        {
            _logger.Fatal(exception, message);
            return _logger.IsFatalEnabled;
        }
    }
}
