// Stand-in for Utils.Logger, which no registry here serves: the verbose-logging switch that the general settings set; debug entries are written only while it is on.
namespace Utils.Logger
{
    public static class LoggerUtilities
    {
        public static bool IsVerboseLogging { get; private set; }

        public static void SetVerboseLogging(bool verbose) => IsVerboseLogging = verbose;
    }
}
