/*
 * Answers the global tracking settings query by loading stored tracking settings, or defaults when
 * none exist, and converting them into a GlobalTrackingSettingsDto. Option groups go through
 * OptionsAssembler, and the detection type and color scale type go through ConvertTo. Thread
 * count, averaging time, decimal places and color scale steps are copied unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Utils.Common.Extensions;
using MediatR;
using Utility.QueueableRequest;
using Privenex.Domain.Computation;
using Privenex.Application.Methods.Dtos;

namespace Privenex.Application.Settings.Queries
{
    public class GetGlobalTrackingSettingsHandler : IQueueableRequestHandler<GetGlobalTrackingSettings, GlobalTrackingSettingsDto>
    {
        private readonly ISettingsRepository<GlobalTrackingSettings> _settingsRepository;

        public GetGlobalTrackingSettingsHandler(ISettingsRepository<GlobalTrackingSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));

        }

        public Task<GlobalTrackingSettingsDto> Handle(GetGlobalTrackingSettings request, CancellationToken cancellationToken)
        {
            // When Exists is false, a new GlobalTrackingSettings supplies the defaults, so Load is
            // called only for stored settings.
            var settings = _settingsRepository.Exists() ? _settingsRepository.Load() : new GlobalTrackingSettings();

            // Domain and DTO names differ: DefaultPointOptions fills DefaultPrimaryOptions and
            // DefaultTransPointOptions fills DefaultTransOptions. Circle-pair and specimen AI
            // detection options both go through ProbeDetectionOptionsToDto, while the method
            // options use the global variant of the computation options conversion.
            var result = new GlobalTrackingSettingsDto()
            {
                DefaultMethodOptions = OptionsAssembler.GlobalComputationOptionsToDto(settings.DefaultMethodOptions),
                DefaultPrimaryOptions = OptionsAssembler.ComputationOptionsToDto(settings.DefaultPointOptions),
                DefaultTransOptions = OptionsAssembler.ComputationOptionsToDto(settings.DefaultTransPointOptions),
                DefaultDetectionType = settings.DefaultDetectionType.ConvertTo<DetectionTypeDto>(),
                DefaultCirclePairDetectionOptions = OptionsAssembler.ProbeDetectionOptionsToDto(settings.DefaultCirclePairDetectionOptions),
                DefaultSpecimenAiDetectionOptions = OptionsAssembler.ProbeDetectionOptionsToDto(settings.DefaultSpecimenAiDetectionOptions),
                DefaultCorrespondenceFinderOptions = OptionsAssembler.CorrespondenceFinderOptionsDomainToDto(settings.DefaultCorrespondenceFinderOptions),
                ThreadCount = settings.ThreadCount,
                DefaultAveragingSeconds = settings.DefaultAveragingSeconds,
                DisplayDecimalPlaces = settings.DisplayDecimalPlaces,
                ScaleDecimalPlaces = settings.ScaleDecimalPlaces,
                DicAreaColorScaleType = settings.DicAreaColorScaleType.ConvertTo<DicAreaColorScaleTypeDto>(),
                DiscreteColorScaleSteps = settings.DiscreteColorScaleSteps
            };

            return Task.FromResult(result);
        }
    }
}
