using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MccDaq;
using Range = MccDaq.Range;

namespace Privenex.Domain.Devices.Devices.MccHelper
{
    /// <summary>
    /// Queries an MCC board for its analog channels and the ranges they accept.
    /// </summary>
    internal class MccAnalogHelper
    {
        private Range[] _ranges = Array.Empty<Range>();

        /// <summary>
        /// The ranges the board accepted in the last <see cref="FindAnalogChansOfType"/> call.
        /// </summary>
        public Range[] GetRangeList() => _ranges;

        /// <summary>
        /// Returns the number of analog input (<see cref="FunctionType.AiFunction"/>) or output
        /// channels of the board, 0 when the board cannot be queried. The default range is the
        /// first range the board accepts.
        /// </summary>
        public int FindAnalogChansOfType(MccBoard board, int analogType, out int resolution, out Range defaultRange, out int lowChannel, out int highChannel)
        {
            resolution = 0;
            defaultRange = Range.NotUsed;
            lowChannel = 0;
            highChannel = -1;
            _ranges = Array.Empty<Range>();

            var isInput = analogType == (int)FunctionType.AiFunction;
            var errorInfo = isInput ? board.BoardConfig.GetNumAdChans(out var count) : board.BoardConfig.GetNumDaChans(out count);
            if (errorInfo.Value != ErrorInfo.ErrorCode.NoErrors || count <= 0)
                return 0;

            errorInfo = isInput ? board.BoardConfig.GetAdResolution(out resolution) : board.BoardConfig.GetDacResolution(out resolution);
            if (errorInfo.Value != ErrorInfo.ErrorCode.NoErrors)
                return 0;

            var ranges = new List<Range>();
            foreach (var range in ((Range[])Enum.GetValues(typeof(Range))).Where(r => r != Range.NotUsed))
            {
                var rangeError = isInput ? board.AIn(0, range, out _) : board.AOut(0, range, 0);
                if (rangeError.Value == ErrorInfo.ErrorCode.NoErrors)
                    ranges.Add(range);
            }

            _ranges = ranges.ToArray();
            if (_ranges.Length == 0)
                return 0;

            defaultRange = _ranges[0];
            highChannel = count - 1;
            return count;
        }

        /// <summary>
        /// Limits of a range read from its name: "Bip2Pt5Volts" is -2.5 to 2.5, "Uni10Volts" 0 to
        /// 10 and "Ma4To20" 4 to 20.
        /// </summary>
        public static (double Start, double End) GetRangeVolts(Range range)
        {
            var match = Regex.Match(range.ToString().Replace("Pt", "."), @"^(Bip|Uni|Ma)([\d.]+)(?:To([\d.]+))?");
            if (!match.Success)
                throw new ArgumentOutOfRangeException(nameof(range), range, null);

            var value = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            return match.Groups[1].Value switch
            {
                "Bip" => (-value, value),
                "Uni" => (0, value),
                _ => (value, double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture))
            };
        }
    }
}
