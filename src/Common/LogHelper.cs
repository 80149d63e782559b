using log4net;

namespace EMSPR.Common
{
    /// <summary>
    /// Writes the application's log through log4net (configured in Web.config).
    /// </summary>
    public static class LogHelper
    {
        private static readonly ILog log = LogManager.GetLogger("SPR");

        public static void WriteLog(string message)
        {
            log.Info(message);
        }

        /// <summary>
        /// Writes the message to the log named after type.
        /// </summary>
        public static void WriteLog(System.Type type, string message)
        {
            LogManager.GetLogger(type).Info(message);
        }
    }
}
