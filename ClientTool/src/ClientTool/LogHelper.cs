/*
 * Writes through two log4net loggers named loginfo and logerror. The assembly attribute loads
 * log4net's configuration from the application config file, and Watch=false means later edits are
 * not reloaded.
 */
using System;
using log4net;

// log4net reads its settings from the log4net section of App.config.
[assembly: log4net.Config.XmlConfigurator(Watch = false)]

namespace ClientTool
{
    /// <summary>
    /// 日志帮助类
    /// </summary>
    public class LogHelper
    {
        private static readonly ILog logInfo = LogManager.GetLogger("loginfo");
        private static readonly ILog logError = LogManager.GetLogger("logerror");

        public static void WriteLog(string info)
        {
            logInfo.Info(info);
        }

        /// <summary>
        /// Despite sharing the WriteLog name, this overload goes to the error logger.
        /// </summary>
        public static void WriteLog(string info, Exception ex)
        {
            logError.Error(info, ex);
        }

        public static void WriteErrorLog(string info)
        {
            logError.Error(info);
        }
    }
}
