/*
 * Sets up NLog to write to a daily-named file in a TCAD_LOG folder beside the assembly, and
 * exposes level methods that all write through the logger named "error". Building a LogSrv
 * replaces the process-wide LogManager.Configuration, so the newest instance's settings apply to
 * every instance. App offers a lazily created shared instance.
 */
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System.Reflection;
using TCADCATCOM.SL;
using System.Windows.Forms;

namespace RENTERIX.SL
{
    public class LogSrv : ILogSrv
    {
        private const string DefaultLogFolder = "TCAD_LOG";
        // ReSharper disable once InconsistentNaming
        private static volatile ILogSrv _instance;
        private static object _syncRoot = new Object();

        public static ILogSrv App
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new LogSrv(GetLogFileName());
                    }
                }

                return _instance;
            }
        }

        public LogSrv() : this(GetLogFileName())
        {
        }

        private LogSrv(string name)
        {
            var config = new LoggingConfiguration();

            var logconsole = new ConsoleTarget("logconsole") { Layout = @"${date:format=HH\:mm\:ss} ${level} ${message}" };

            var LogFilePath = GetAssemblyLocation();
            // GetLogFileName runs once per instance, so the date in FileName is that of
            // construction.
            var DefaultLogFile = name;

            var logFile = new FileTarget("logFile")
            {
                FileName = Path.Combine(LogFilePath, DefaultLogFolder, DefaultLogFile),
                Layout = @"${date:format=HH\:mm\:ss} ${level} ${message}",
                ArchiveEvery = FileArchivePeriod.Day,
                MaxArchiveFiles = 7,
                ArchiveFileName = "${basedir}/PlugIn/Logs//Archived_LogFile.${shortdate}.{#}.log"
            };

            config.AddTarget(logFile);
            config.AddRule(LogLevel.Info, LogLevel.Fatal, logFile);
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, logFile);

            // Assigning LogManager.Configuration applies these rules at once to every logger in
            // the process.
            LogManager.Configuration = config;


        }

        public static string GetLogFileName()
        {
            var logFileName = string.Empty;
            var date = DateTime.Now;
            // Month and day are not zero-padded: month 3, day 5 give a name ending in
            // _Month_3_Day_5.lg.
            logFileName = string.Format("{0}_Year_{1}_Month_{2}_Day_{3}.lg",
                "TCAD_Catalog"
                , date.Year, date.Month, date.Day);
            return logFileName;
        }

        private static string GetAssemblyLocation()
        {
            // Location is turned into a Uri and back so that percent-escapes are decoded, and then
            // its directory part is returned.
            var codeBase = System.Reflection.Assembly.GetCallingAssembly().Location;
            var uri = new UriBuilder(new Uri(codeBase));
            string path = Uri.UnescapeDataString(uri.Path);
            return System.IO.Path.GetDirectoryName(path);

        }

        public void FAT(string msg)
        {
            LogManager.GetLogger("error").Fatal(msg);
        }

        public void WRN(string msg)
        {
            LogManager.GetLogger("error").Warn(msg);
        }

        public void DBG(string msg)
        {
            LogManager.GetLogger("error").Debug(msg);
        }

        public void INF(string msg)
        {
            LogManager.GetLogger("error").Info(msg);
        }

        /// <summary>
        /// With sendClientMsg set, the message is also sent to the client, prefixed by the version
        /// string from ShowHideMainAppPanelCmd.
        /// </summary>
        public void ERR(string msg, bool sendClientMsg = false)
        {
            LogManager.GetLogger("error").Error(msg);
            if (sendClientMsg) MsgHelper.SendClientMsg(RENTERIX.RVT.Commands.ShowHideMainAppPanelCmd.GetVersion() + $"\n {msg} ");
        }
    }
}
