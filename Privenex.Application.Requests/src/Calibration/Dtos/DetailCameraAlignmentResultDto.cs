/*
 * Returns the computed 2D calibrations together with one match info for each calibration.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class DetailCameraAlignmentResultDto {
        [NotNull]
        public IReadOnlyList<IComputedCalibration2D> Calibrations { get; }

        [NotNull]
        public IReadOnlyList<DetailCameraMatchInfoDto> MatchInfos { get; }

        /// <summary>
        /// Throws ArgumentException unless both lists have the same count, which keeps each entry
        /// paired with the entry at the same index in the other list. Null lists fail on Count with
        /// NullReferenceException.
        /// </summary>
        public DetailCameraAlignmentResultDto(IReadOnlyList<IComputedCalibration2D> calibrations, IReadOnlyList<DetailCameraMatchInfoDto> matchInfos) {
            if (matchInfos.Count != calibrations.Count) {
                throw new ArgumentException("The number of infos must be the same as the number of calibrations.", nameof(matchInfos));
            }
            this.Calibrations = calibrations;
            this.MatchInfos = matchInfos;
        }
    }
}
