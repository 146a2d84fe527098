/*
 * Builds an NLog logger on a private LogFactory and writes every message at Debug level and above
 * to a dated file in a "logs" folder beside the assembly. The Error, Warn, Debug and Info methods
 * pass straight to that logger. Instance creates one shared LogSrv under a lock on first access.
 * The public constructor instead builds a new, independent factory each time.
 */
using System.IO;

namespace FENLARIA.SL
{
    public class LogSrv : ILog
    {
        private const string LoggerName = "aarea_v2_logger";
        private readonly NLog.LogFactory _factory;
        private readonly NLog.Logger _logger;
        private static readonly object Lock = new();
        private static volatile ILog? _instance;
        /// <summary>
        /// The file name is fixed when the first instance is made, so a long-running process keeps
        /// writing under the name of its start day.
        /// </summary>
        public static ILog Instance
        {
            get
            {
                lock (Lock)
                {
                    _instance ??= new LogSrv(GetLogFileName());
                }

                return _instance;
            }
        }

        /// <summary>
        /// Each call gets its own factory and configuration, separate from the shared Instance.
        /// </summary>
        public LogSrv()
            : this(GetLogFileName()) { }
        private LogSrv(string name)
        {
            _factory = new();

            var config = new NLog.Config.LoggingConfiguration(_factory);

            var consoleTarget = new NLog.Targets.ConsoleTarget("consoleTarget")
            {
                Layout = "${longdate} [${level:uppercase=true}] ${logger} - ${message} ${exception:format=ToString}",
            };

            var fileTarget = new NLog.Targets.FileTarget("fileTarget")
            {
                FileName = Path.Combine(GetAssemblyDirectory(), "logs", name),
                Layout = "${longdate} [${level:uppercase=true}] ${logger} - ${message} ${exception:format=ToString}",
                ArchiveEvery = NLog.Targets.FileArchivePeriod.Day,
                MaxArchiveFiles = 7,
                ArchiveFileName = "${basedir}/logs/log-${level}-${shortdate}.{##}.log",
            };

            config.AddTarget(fileTarget);
            // The rule matches only the logger named LoggerName, which is the one fetched below,
            // so all four wrapper methods reach the file. Trace messages fall below the Debug
            // minimum and are dropped.
            config.AddRule(NLog.LogLevel.Debug, NLog.LogLevel.Fatal, fileTarget, LoggerName);

            _factory.Configuration = config;
            // Taking the logger from this factory, not from the global LogManager, ties it to the
            // configuration above.
            _logger = _factory.GetLogger(LoggerName);
        }

        public static string GetLogFileName()
        {
            var now = DateTime.Now;
            // Parts are not zero-padded: month 3 and day 5 give "log-<year>-3-5.txt", not
            // "-03-05".
            return "log-" + string.Format("{0}-{1}-{2}", now.Year, now.Month, now.Day) + ".txt";
        }

        private static string GetAssemblyDirectory()
        {
            var uriBuilder = new UriBuilder(new Uri(System.Reflection.Assembly.GetCallingAssembly().Location));
            // Unescaping turns sequences such as %20 in the location URI back into spaces before
            // the directory is taken.
            return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path))!;
        }

        #region ILog

        public void Error(string msg)
        {
            _logger.Error(msg);
        }

        public void Warn(string msg)
        {
            _logger.Warn(msg);
        }

        public void Debug(string msg)
        {
            _logger.Debug(msg);
        }

        public void Info(string msg)
        {
            _logger.Info(msg);
        }
        #endregion
    }
}
