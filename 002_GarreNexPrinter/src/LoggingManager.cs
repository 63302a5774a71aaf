/*
 * Exposes one shared log4net logger, fetched by name, for the program.
 */
using log4net;

namespace GarreNex.Printer
{
    class LoggingManager
    {
        public static readonly ILog log = LogManager.GetLogger("RollingLogFileAppender");
    }
}
