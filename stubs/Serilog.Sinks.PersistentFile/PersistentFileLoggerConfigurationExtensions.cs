// Stand-in for Serilog.Sinks.PersistentFile, which no registry here serves: writes the log file through the served Serilog.Sinks.File, rolling on size.
using Serilog.Configuration;
using Serilog.Events;

namespace Serilog
{
    public static class PersistentFileLoggerConfigurationExtensions
    {
        public static LoggerConfiguration PersistentFile(
            this LoggerSinkConfiguration sinkConfiguration,
            string path,
            LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose,
            string outputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
            long? fileSizeLimitBytes = 1073741824,
            bool rollOnFileSizeLimit = false,
            int? retainedFileCountLimit = 31)
        {
            return sinkConfiguration.File(path,
                restrictedToMinimumLevel: restrictedToMinimumLevel,
                outputTemplate: outputTemplate,
                fileSizeLimitBytes: fileSizeLimitBytes,
                rollOnFileSizeLimit: rollOnFileSizeLimit,
                retainedFileCountLimit: retainedFileCountLimit);
        }
    }
}
