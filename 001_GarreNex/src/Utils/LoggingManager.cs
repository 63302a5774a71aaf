/*
 * Exposes one shared log4net logger, named RollingLogFileAppender, for the program's logging.
 */
using log4net;

namespace GarreNex.Utils
{
    class LoggingManager
    {
        #region Fields

        public static readonly ILog log = LogManager.GetLogger("RollingLogFileAppender");

        #endregion
    }
}
