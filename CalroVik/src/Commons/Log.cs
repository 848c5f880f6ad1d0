/*
 * Wraps one log4net logger behind a single shared instance; each method forwards its message at
 * the level it is named for.
 */
using log4net;
using System.Reflection;

namespace CalroVik.Commons
{
    class Log
    {
        private static readonly Log current = new Log();
        public static Log Current
        {
            get
            {
                return current;
            }
        }

        private ILog logger;

        public Log()
        {
            // DeclaringType here is Log itself, so every message goes through the logger named for
            // this class, whatever code calls it.
            logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        internal void Fatal(object message)
        {
            logger.Fatal(message);
        }

        internal void Error(object message)
        {
            logger.Error(message);
        }

        internal void Warn(object message)
        {
            logger.Warn(message);
        }

        internal void Info(object message)
        {
            logger.Info(message);
        }

        internal void Debug(object message)
        {
            logger.Debug(message);
        }
    }
}
