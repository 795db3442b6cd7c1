/*
 * Turns a set of legacy calibration issue flags into readable multi-line text.
 */
using System;
using System.Text;
using Privenex.Application.Requests.Resources;
using JetBrains.Annotations;
using Utils.Common.Extensions;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public static class LegacyCalibrationIssuesDtoExtensions {
        /// <summary>
        /// Returns null for None. Otherwise it writes one "- description" line per set flag, in
        /// Enum.GetValues order, joined by Environment.NewLine with no trailing break. The pose
        /// decomposition line gets the formatted maximum error appended when one is given. A value
        /// that sets no named flag yields an empty string.
        /// </summary>
        [CanBeNull]
        public static string GetMultiLineDescription(this LegacyCalibrationIssuesDto issues, double? maxCoordinateSystemErrorPx) {
            if (issues == LegacyCalibrationIssuesDto.None) {
                return null;
            }
            var sb = new StringBuilder();
            foreach (LegacyCalibrationIssuesDto value in Enum.GetValues(typeof(LegacyCalibrationIssuesDto))) {
                if (value == LegacyCalibrationIssuesDto.None) {
                    continue;
                }
                if (issues.HasFlag(value)) {
                    if (sb.Length > 0) {
                        sb.Append(Environment.NewLine);
                    }
                    sb.Append("- " + value.GetDescription());
                    if (value == LegacyCalibrationIssuesDto.CoordinateSystemPoseDecompositionIsInaccurate && maxCoordinateSystemErrorPx.HasValue) {
                        sb.Append(" " + string.Format(Strings.MaxCoordinateSystemErrorFormat, maxCoordinateSystemErrorPx));
                    }
                }
            }
            return sb.ToString();
        }
    }
}
