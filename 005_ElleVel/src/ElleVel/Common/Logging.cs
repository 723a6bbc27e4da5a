using NLog;
using NLog.Config;
using NLog.Targets;

namespace ElleVel.Common
{
    public class Logging
    {
        /// <summary>
        /// The one log file; callers set its FileName after InitializeLogging. A later call keeps
        /// this target, so the name a caller set stays in force.
        /// </summary>
        public static FileTarget JalleroLogTarget { get; set; }

        public static void InitializeLogging()
        {
            var config = new LoggingConfiguration();

            if (JalleroLogTarget == null)
            {
                JalleroLogTarget = new FileTarget("logfile") { FileName = "Jallero.log" };
                JalleroLogTarget.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.DateAndSequence;
            }
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, JalleroLogTarget);

            LogManager.Configuration = config;
        }
    }
}
