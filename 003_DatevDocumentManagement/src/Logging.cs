/*
 * Builds the NLog configuration in code: console output for Info through Fatal, and three file
 * targets split by level into Info, Debug, and Warn through Error. The file targets stay in static
 * properties so Main can point them at per-client files afterwards, which only works once
 * InitializeLogging has run.
 */
using NLog;
using NLog.Config;
using NLog.Targets;

namespace DatevDocumentManagement
{
    public class Logging
    {
        public static FileTarget TransferToDatev { get; set; }
        public static FileTarget TransferToDatevDebug { get; set; }
        public static FileTarget TransferToDatevError { get; set; }

        public static void InitializeLogging()
        {
            var config = new LoggingConfiguration();

            var consoleTarget = new ConsoleTarget("logconsole");
            // Level ranges are inclusive and the rules name no logger, so routing depends only on
            // the level; an Info message reaches both the console and TransferToDatev.
            config.AddRule(LogLevel.Info, LogLevel.Fatal, consoleTarget);

            TransferToDatev = new FileTarget("logfile") { FileName = "TransferToDatev.log" };
            TransferToDatev.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.DateAndSequence;
            config.AddRule(LogLevel.Info, LogLevel.Info, TransferToDatev);

            TransferToDatevDebug = new FileTarget("logfile") { FileName = "TransferToDatevDebug.log" };
            TransferToDatevDebug.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.DateAndSequence;
            config.AddRule(LogLevel.Debug, LogLevel.Debug, TransferToDatevDebug);

            TransferToDatevError = new FileTarget("logfile") { FileName = "TransferToDatevError.log" };
            TransferToDatevError.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.DateAndSequence;
            config.AddRule(LogLevel.Warn, LogLevel.Error, TransferToDatevError);

            LogManager.Configuration = config;
        }
    }
}
