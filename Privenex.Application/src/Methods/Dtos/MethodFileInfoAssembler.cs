/*
 * Builds display DTOs that describe a saved method or an offline recording, using the method, its
 * configuration and its loaded calibration info. Both public entry points require a loaded
 * calibration, create the DTO with the calibration name and unit name, then hand it to
 * AssembleMethodFileInfoDto to fill the shared fields: notes, calibration issues, plane offset
 * values, probes and custom-value probe ids. The offline path also adds camera entries from the
 * calibration and one results entry per folder name. If the method config has no calibration info,
 * every entry point throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Utils.Common.Extensions;

namespace Privenex.Application.Methods.Dtos
{
    internal class MethodFileInfoAssembler
    {
        public static MethodFileInfoDto MethodToFileInfoDto(Method method, string methodPath, DateTime calibrationModificationTime, bool isOfflineOnly)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            // The unit name is read from this calibration before the DTO exists, so the check is
            // needed here even though AssembleMethodFileInfoDto repeats it.
            var calibration = method.MethodConfig.GetCalibrationInfo();
            if (calibration == null)
                throw new InvalidOperationException("Calibration not loaded for method: " + method.Id);

            string defaultCalibName = method.MethodConfig.CalibrationName;
            string unitName = calibration.UnitName;
            var methodFileInfoDto = new MethodFileInfoDto(method.Id, methodPath, defaultCalibName, unitName);

            AssembleMethodFileInfoDto(methodFileInfoDto, method, calibrationModificationTime, isOfflineOnly);

            return methodFileInfoDto;
        }

        /// <summary>
        /// recordSizeMb may be null and is stored unchanged. calibCreationTime ends up in the DTO's
        /// CalibrationModificationTime field. resultsFolderNames is enumerated, and an empty list
        /// leaves Results empty.
        /// </summary>
        public static MethodRecordInfoDto OfflineMethodToRecordInfoDto(OfflineMethod method, float? recordSizeMb, IReadOnlyList<string> resultsFolderNames, DateTime calibCreationTime, bool isOfflineOnly, bool hasRecordedData)
        {
            var calibration = method.MethodConfig.GetCalibrationInfo();
            if (calibration == null)
                throw new InvalidOperationException("Calibration not loaded for method: " + method.Id);

            string defaultCalibName = method.MethodConfig.CalibrationName;
            string unitName = calibration.UnitName;
            var offlineMethodFileInfoDto = new MethodRecordInfoDto(method.RecordName, method.WorkingDirectory, defaultCalibName, unitName)
            {
                CameraCount = method.ImageSetup.CameraCount,
                ScaleCompensationFactor = calibration.ScaleCompensationFactor,
                RecordSizeMb = recordSizeMb,
                HasRecordedData = hasRecordedData,
                CameraOriginsDistance = calibration.CameraOriginsDistance
            };

            AssembleMethodFileInfoDto(offlineMethodFileInfoDto, method, calibCreationTime, isOfflineOnly);
            // Camera entries are built from the calibration together with the image setup's AoIs.
            // They are appended only after the shared fields have been filled.
            var cameraInfo = Calibration.Dtos.CalibrationInfoAssembler.CalibrationInfoToCameraInfoDto(calibration, null, method.ImageSetup.AoIs);
            offlineMethodFileInfoDto.CalibrationCameras.AddRange(cameraInfo);

            // The lazy Select is enumerated once by AddRange and yields one MethodResultsInfoDto
            // per folder name, with duplicates kept.
            var resultsInfoDtos = resultsFolderNames.Select(folderName => new MethodResultsInfoDto(folderName));
            offlineMethodFileInfoDto.Results.AddRange(resultsInfoDtos);
            return offlineMethodFileInfoDto;
        }

        /// <summary>
        /// For 3D configs, only Regular and Planar modes allow distance fields. Any mode not listed
        /// throws ArgumentOutOfRangeException, so a new enum value needs its own case here.
        /// </summary>
        static bool CanShowDistanceInfoFor3D(CorrespondenceFindingMode mode)
        {
            switch (mode)
            {
                case CorrespondenceFindingMode.Manual:
                    return false;
                case CorrespondenceFindingMode.Regular:
                    return true;
                case CorrespondenceFindingMode.Planar:
                    return true;
                case CorrespondenceFindingMode.Cylindrical:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        protected static void AssembleMethodFileInfoDto(MethodFileInfoDto dto, Method method, DateTime calibrationModificationTime, bool isOfflineOnly)
        {
            var calibration = method.MethodConfig.GetCalibrationInfo();
            if (calibration == null)
                throw new InvalidOperationException("Calibration not loaded for method: " + method.Id);

            dto.CalibrationModificationTime = calibrationModificationTime;
            dto.Notes = method.MethodConfig.MethodNotes;
            dto.IsResultsSavingActive = method.MethodConfig.IsResultsSavingActive;
            dto.AnyProbeMapsOutOfImage = method.AnyProbeMapsOutsideOfImage();
            dto.IsOfflineOnly = isOfflineOnly;
            dto.CalibrationIssues = calibration.Issues.ConvertTo<LegacyCalibrationIssuesDto>();

            bool showDistanceInfoFor3D = false;
            if (method.MethodConfig is MethodConfig3D methodConfig3D)
                showDistanceInfoFor3D = CanShowDistanceInfoFor3D(methodConfig3D.CorrespondenceFindingMode);

            // Plane offset fields are filled for every 2D calibration, but for 3D configs only
            // when the correspondence mode allows it. Otherwise all three fields keep their
            // defaults.
            if (calibration is CalibrationInfo2D || showDistanceInfoFor3D)
            {
                // Exactly one of the three fields is set. The stored value is treated as half the
                // thickness or diameter, so a DistanceToMeasuringPlane of 1.5 gives a
                // SpecimenThickness or SpecimenDiameter of 3.0.
                switch (method.MethodConfig.PlaneOffsetType)
                {
                    case PlaneOffsetType.FlatSpecimenThickness:
                        dto.SpecimenThickness = method.MethodConfig.DistanceToMeasuringPlane * 2;
                        break;

                    case PlaneOffsetType.RoundSpecimenDiameter:
                        dto.SpecimenDiameter = method.MethodConfig.DistanceToMeasuringPlane * 2;
                        break;

                    case PlaneOffsetType.DistanceToMeasuringPlane:
                        dto.DistanceToMeasuringPlane = method.MethodConfig.DistanceToMeasuringPlane;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("PlaneOffsetType");
                }
            }

            var probeInfos = method.Probes.Select(probe =>
            {
                var probeTypeDto = probe.Type.ConvertTo<ProbeTypeDto>().GetDescription();
                // L0 is only available on line probes. Every other probe type passes null.
                var l0 = (probe as LineProbe)?.L0;

                return new MethodProbeInfoDto(probe.DisplayName, probeTypeDto, l0);
            });

            dto.Probes.AddRange(probeInfos);

            // Only computed values whose id is marked custom contribute their probe id. A probe
            // with several custom values therefore appears once for each of them.
            var usedCustomValuesProbeIds = method.ComputedValues
                .Where(item => item.Id.IsCustomValue)
                .Select(item => item.Id.ProbeId);

            dto.UsedCustomValues.AddRange(usedCustomValuesProbeIds);
        }
    }
}
