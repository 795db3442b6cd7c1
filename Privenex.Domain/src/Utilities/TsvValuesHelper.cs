/*
 * Column names for TSV value files and a header pattern that splits "Time [s]" into "Time" and
 * "s", while "Frame Id" yields only a name.
 */
namespace Privenex.Domain.Utilities
{
    using System.Text.RegularExpressions;

    public static class TsvValuesHelper
    {
        public const string FrameIdColumnName = "Frame Id";
        public const string TimeSecondsColumnName = "Time [s]";

        public static readonly Regex HeaderRegex = new Regex(@"^([^[\]]+)(?:\s+\[([^\]]*)\])?$", RegexOptions.Compiled);
    }
}
