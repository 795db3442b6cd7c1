/*
 * Replaces the stored global calibration settings with values from the request. Grid info goes
 * through CalibrationInfoAssembler, scale validation and calibration bar detection defaults go
 * through AutoMapper, and the undistortion limit goes through UndistortionCriteria. A new
 * GlobalCalibrationSettings is then built and saved. Nothing is loaded first, so every stored
 * value is overwritten by this request's content.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using AutoMapper;
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Calibration.Intrinsics;
using MediatR;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.Settings.Commands
{
    public class SetGlobalCalibrationSettingsHandler : IQueueableRequestHandler<SetGlobalCalibrationSettings>
    {

        private readonly ISettingsRepository<GlobalCalibrationSettings> _settingsRepository;
        private readonly IMapper _mapper;

        public SetGlobalCalibrationSettingsHandler(ISettingsRepository<GlobalCalibrationSettings> settingsRepository,
                                                   IMapper mapper)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public Task Handle(SetGlobalCalibrationSettings request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // This variable and request.Settings.DefaultSettings, read directly further down for
            // the thickness values, are the same object.
            CalibrationSettingsDto calibrationSettingsDto = request.Settings.DefaultSettings;
            
            // The limit saved below is read back from these criteria rather than taken straight
            // from the DTO, so whatever CreateForMaxDistancePx does with the value decides what is
            // stored.
            var undistortionCriteria = UndistortionCriteria.CreateForMaxDistancePx(calibrationSettingsDto.MaxUndistortionErrorPx);

            CalibrationGridInfo gridInfo = CalibrationInfoAssembler.CreateDomainCalibrationInfo(calibrationSettingsDto.GridInfo);
            ScaleValidationDefaultSettings scaleValidationDefaultSettings = _mapper.Map<ScaleValidationDefaultSettings>(request.Settings.ScaleValidationDefaultSettings);

            // The mapped object is changed after mapping. When RodCalibrationAdjustmentSettings is
            // null, the MaxRmsError produced by the mapper stays in place.
            RodCalibrationAdjustmentSettings calibrationBarDetectionSettingsDefaults = _mapper.Map<RodCalibrationAdjustmentSettings>(request.Settings.CalibrationBarDetectionSettings);
            // Rod calibration adjustment shares these settings; only its error limit is its own.
            if (request.Settings.RodCalibrationAdjustmentSettings != null)
                calibrationBarDetectionSettingsDefaults.MaxRmsError = request.Settings.RodCalibrationAdjustmentSettings.MaxRmsError;

            var settings = new GlobalCalibrationSettings(
                gridInfo,
                calibrationSettingsDto.CamerasDistance,
                undistortionCriteria.MaxDistancePx,
                request.Settings.DefaultSettings.GridThickness,
                request.Settings.DefaultSettings.SpecimenThickness,
                scaleValidationDefaultSettings,
                calibrationBarDetectionSettingsDefaults,
                calibrationSettingsDto.UseComplexDistortions);

            // Save replaces the stored instance as a whole.
            _settingsRepository.Save(settings);

            return Task.CompletedTask;
        }

    }
}
