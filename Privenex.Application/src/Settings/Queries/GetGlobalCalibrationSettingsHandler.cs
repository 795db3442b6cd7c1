/*
 * Answers the global calibration settings query from stored settings or defaults and builds a
 * GlobalCalibrationSettingsDto from three parts. The calibration defaults are built by
 * CalibrationInfoAssembler, and the scale validation and calibration bar detection settings are
 * converted by AutoMapper. The rod calibration adjustment part is mapped onto the finished DTO
 * afterwards.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Domain.Repositories;
using AutoMapper;
using MediatR;
using Utility.QueueableRequest;
using Privenex.Domain.Calibrations;

namespace Privenex.Application.Settings.Queries
{
    public class GetGlobalCalibrationSettingsHandler : IQueueableRequestHandler<GetGlobalCalibrationSettings, GlobalCalibrationSettingsDto>
    {
        private readonly ISettingsRepository<GlobalCalibrationSettings> _settingsRepository;
        private readonly IMapper _mapper;

        public GetGlobalCalibrationSettingsHandler(ISettingsRepository<GlobalCalibrationSettings> settingsRepository, IMapper mapper)
        {
            _settingsRepository = settingsRepository ?? 
                                  throw new ArgumentNullException(nameof(settingsRepository));
            _mapper = mapper ?? 
                      throw new ArgumentNullException(nameof(mapper));
        }

        public Task<GlobalCalibrationSettingsDto> Handle(GetGlobalCalibrationSettings request, CancellationToken cancellationToken)
        {
            // Exists is checked first, so when nothing is stored the defaults of a new
            // GlobalCalibrationSettings are used and Load is not called.
            var settings = _settingsRepository.Exists() ? _settingsRepository.Load() : new GlobalCalibrationSettings();

            // Six separate settings values are passed by position in the assembler's parameter
            // order, the last one computed by GetUndistCriteria.
            var calibrationSettings = CalibrationInfoAssembler.ToCalibrationSettingsDto(
                settings.DefaultGridOptions,
                settings.UseComplexDistortions,
                settings.DefaultCamerasDistance,
                settings.DefaultGridThickness,
                settings.DefaultSpecimenThickness,
                settings.GetUndistCriteria());

            var scaleValidationSettings =
                _mapper.Map<ScaleValidationDefaultSettingsDto>(settings.ScaleValidationDefaultSettings);

            var calibrationBarDetectionSettings =
                _mapper.Map<CalibrationBarDetectionSettingsDto>(settings.CalibrationBarDetectionSettings);
            
            // RodCalibrationAdjustmentSettings is mapped from the same
            // CalibrationBarDetectionSettings object as the bar detection DTO; the mapper
            // configuration for each target type decides which fields each receives.
            var dto = new GlobalCalibrationSettingsDto(
                calibrationSettings, scaleValidationSettings, calibrationBarDetectionSettings)
            {
                RodCalibrationAdjustmentSettings = _mapper.Map<RodCalibrationAdjustmentSettingsDto>(settings.CalibrationBarDetectionSettings)
            };

            return Task.FromResult(dto);
        }
    }
}
