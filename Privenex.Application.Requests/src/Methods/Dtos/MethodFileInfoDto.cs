/*
 * Describes method files and their records for listing. MethodFileInfoDto adds calibration, unit,
 * notes and probe data to FileInfoDto, and MethodRecordInfoDto adds recording details and results.
 * OfflineMethodFileInfoDto groups records and derives its loadability, offline flag and summary
 * text from them. MethodRecordInfoDto and the offline type override CanBeLoaded with their own
 * rules.
 */
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Privenex.Application.Requests.Calibration.Dtos;

namespace Privenex.Application.Requests.Methods.Dtos
{
    public class MethodProbeInfoDto
    {
        public MethodProbeInfoDto(string probeDisplayName, string probeTypeName, decimal? probeL0)
        {
            ProbeDisplayName = probeDisplayName;
            ProbeTypeName = probeTypeName;
            ProbeL0 = probeL0;
        }

        public string ProbeDisplayName { get; }
        public string ProbeTypeName { get; }
        public decimal? ProbeL0 { get; }

        /// <summary>
        /// Uses three decimals, so 12.5 gives "L0: 12.500" in a culture with a dot separator.
        /// Without a value the string is empty.
        /// </summary>
        public string ProbeL0String =>
            ProbeL0.HasValue ? $"L0: {ProbeL0:F3}" : string.Empty;
    }

    public class MethodRecordInfoDto : MethodFileInfoDto
    {
        public MethodRecordInfoDto(string name, string path, string calibrationName, string unitName)
            : base(name, path, calibrationName, unitName)
        {
        }

        public int CameraCount { get; set; }
        /// <summary>
        /// Get-only lists created empty, so they are not null and are filled in place.
        /// </summary>
        public List<ICalibrationCameraInfo> CalibrationCameras { get; } = new List<ICalibrationCameraInfo>();
        public float? RecordSizeMb { get; set; }
        public bool HasRecordedData { get; set; }
        public double ScaleCompensationFactor { get; set; }
        public double? CameraOriginsDistance { get; set; }
        public bool HasCameraOriginsDistance => CameraOriginsDistance.HasValue;
        public List<MethodResultsInfoDto> Results { get; } = new List<MethodResultsInfoDto>();
        /// <summary>
        /// A record's loadability depends only on HasRecordedData.
        /// </summary>
        public override bool CanBeLoaded => HasRecordedData;
    }

    public class LegacyMethodRecordInfoDto : FileInfoDto
    {
        public LegacyMethodRecordInfoDto(string name, string path)
            : base(name, path)
        {
        }
    }

    public class MethodResultsInfoDto
    {
        public MethodResultsInfoDto(string resultsName)
        {
            ResultsName = resultsName;
        }

        public string ResultsName { get; set; }
    }

    public class MethodFileInfoDto : FileInfoDto
    {
        public MethodFileInfoDto(string name, string path, string calibrationName, string unitName)
            : base(name, path)
        {
            CalibrationName = calibrationName;
            UnitName = unitName;
        }

        public string CalibrationName { get; }
        public DateTime CalibrationModificationTime { get; set; }
        public string UnitName { get; }
        public decimal? DistanceToMeasuringPlane { get; set; }
        public decimal? SpecimenThickness { get; set; }
        public decimal? SpecimenDiameter { get; set; }

        /// <summary>
        /// Takes the first non-null value: the explicit distance, else half the thickness, else
        /// half the diameter, else null. Dividing a null decimal gives null, which lets the chain
        /// fall through. For example, a null distance and a thickness of 4 give 2, and a diameter
        /// of 10 alone gives 5.
        /// </summary>
        public decimal? GetDistanceToMeasuringPlane()
        {
            return DistanceToMeasuringPlane
                   ?? SpecimenThickness / 2
                   ?? SpecimenDiameter / 2;
        }

        public string Notes { get; set; }
        /// <summary>
        /// Notes made only of whitespace count as no notes.
        /// </summary>
        public bool HasNotes => !string.IsNullOrWhiteSpace(Notes);
        public bool IsResultsSavingActive { get; set; }
        public bool IsOfflineOnly { get; set; }
        public bool AnyProbeMapsOutOfImage { get; set; }
        public List<MethodProbeInfoDto> Probes { get; } = new List<MethodProbeInfoDto>();
        public List<string> UsedCustomValues { get; } = new List<string>();
        public LegacyCalibrationIssuesDto CalibrationIssues { get; set; }
        /// <summary>
        /// Any value other than None reports issues.
        /// </summary>
        public bool HasCalibrationIssues => CalibrationIssues != LegacyCalibrationIssuesDto.None;
    }

    public class OfflineMethodFileInfoDto : FileInfoDto
    {
        public OfflineMethodFileInfoDto(string name, string path)
            : base(name, path)
        {
        }

        /// <summary>
        /// Typed as FileInfoDto, so legacy and regular records can share the list. Members that
        /// need record data filter with OfType&lt;MethodRecordInfoDto&gt;.
        /// </summary>
        public List<FileInfoDto> Records { get; } = new List<FileInfoDto>();
        /// <summary>
        /// True as soon as any record is loadable. An empty list gives false.
        /// </summary>
        public override bool CanBeLoaded => Records.Any(r => r.CanBeLoaded);

        /// <summary>
        /// Only MethodRecordInfoDto entries are checked. Legacy entries are ignored, and if none
        /// match the result is false.
        /// </summary>
        public bool IsOfflineOnly => Records.OfType<MethodRecordInfoDto>().Any(item => item.IsOfflineOnly);
        public float? TotalRecordSizeMb { get; set; }

        /// <summary>
        /// N0 rounds to whole megabytes with group separators, so 1234.6 gives "1,235 MB" in an
        /// English culture. Null gives an empty string.
        /// </summary>
        public string TotalRecordSizeMbString =>
            TotalRecordSizeMb.HasValue ? $"{TotalRecordSizeMb:N0} MB" : string.Empty;

        public string LatestRecordName { get; set; }

        /// <summary>
        /// Starts with the record count and uses the singular resource only when there is exactly
        /// one record. The results part is appended only when results exist, so three records
        /// holding five results in total give the count 3 with the plural text, then ", 5" with the
        /// results text.
        /// </summary>
        public string RecordAndResultsInfo
        {
            get
            {
                var text = new StringBuilder();
                text.Append($"{Records.Count} {(Records.Count == 1 ? Strings.Record : Strings.Records)}");

                // Legacy entries carry no results, and OfType skips them.
                var resultsCount = Records.OfType<MethodRecordInfoDto>().Sum(item => item.Results.Count);

                if (resultsCount > 0)
                {
                    text.Append($", {resultsCount} {Strings.Results}");
                }

                return text.ToString();
            }
        }
    }
}
