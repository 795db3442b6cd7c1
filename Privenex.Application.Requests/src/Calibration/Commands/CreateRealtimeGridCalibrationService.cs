using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
    /// <summary>
    /// Testanwendungsfall: Berechnung einer Kalibrierung von Grids eines selbsterzeugenden Lichtgitters.
    /// <br/>(Derzeit untersuchtes Muster: zwei versetzte Lochgitter)
    /// </summary>
    public class CreateRealtimeGridCalibrationService : IRequest<IRealtimeGridCalibrationService>
    {
        #region constructors

        /// <summary>
        /// Ctor of the command; the camera list and the settings are mandatory, the computed camera
        /// models are not.
        /// </summary>
        public CreateRealtimeGridCalibrationService(
            IReadOnlyList<CameraInfoDto> cameraInfoDtos,
            CalibrationSettingsDto calibrationSettings,
            IReadOnlyList<IComputedCalibration> computedCameraModels)
        {
            // A null camera list or null settings fails here at construction time, before the
            // request reaches the MediatR pipeline.
            CameraInfoDtos = cameraInfoDtos ?? throw new ArgumentNullException(nameof(cameraInfoDtos));
            CalibrationSettings = calibrationSettings ?? throw new ArgumentNullException(nameof(calibrationSettings));
            // Not null-checked, unlike the two arguments above, so a handler may receive null here
            // and has to allow for it.
            ComputedCameraModels = computedCameraModels;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Liste der Kameras, deren Bilder zur Berechnung der Kalibrierung verwendet werden können.
        /// </summary>
        public IReadOnlyList<CameraInfoDto> CameraInfoDtos { get; }

        /// <summary>
        /// Die einzelnen layout-Informationen.
        /// </summary>
        public CalibrationSettingsDto CalibrationSettings { get; }

        /// <summary>
        /// Already computed camera models handed to the realtime service together with the cameras;
        /// this may be null.
        /// </summary>
        public IReadOnlyList<IComputedCalibration> ComputedCameraModels { get; }

        #endregion
    }
}
