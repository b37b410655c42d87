/*
 * Writes error messages through one log4net logger named after Log4Helper, whatever the calling
 * class.
 */
using log4net;

namespace BraraVik
{
    /// <summary>
    /// 日志
    /// </summary>
    public static class Log4Helper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Log4Helper));

        public static void Error(string msg)
        {
            log.Error(msg);
        }
    }
}
