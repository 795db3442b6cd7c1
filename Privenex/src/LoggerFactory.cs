/*
 * Makes a new Logger for each requested type on every call, with no caching.
 */
using Utils.Logger;

namespace Privenex
{
    class LoggerFactory : ILoggerFactory
    {
        public ILogger Create(System.Type type)
        {
            return new Logger(type);
        }
    }
}
