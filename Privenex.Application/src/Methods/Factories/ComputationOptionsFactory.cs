/*
 * Builds default option DTOs for computation, detection and display by loading the global tracking
 * settings and mapping one section of them through OptionsAssembler. Every method except
 * CreateForTensileTracker calls TryLoad afresh and keeps nothing between calls, so each call sees
 * the settings as currently stored. When TryLoad yields null, a newly constructed
 * GlobalTrackingSettings supplies the values instead. No method depends on another having been
 * called first.
 */
using System;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Domain.Computation;
using Privenex.Domain.Probes.Reference.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Utils.Common.Extensions;

namespace Privenex.Application.Methods.Factories
{
    public class ComputationOptionsFactory : IComputationOptionsFactory
    {
        /// <summary>
        /// Only read from; each Create method reloads through TryLoad rather than caching settings,
        /// so saved changes appear on the next call.
        /// </summary>
        private readonly ISettingsRepository<GlobalTrackingSettings> _settingsRepository;

        public ComputationOptionsFactory(ISettingsRepository<GlobalTrackingSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public PointComputationOptionsDto CreateDefault()
        {
            // A null from TryLoad means no stored settings, and the defaults of a new
            // GlobalTrackingSettings are mapped instead.
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();
            return OptionsAssembler.ComputationOptionsToDto(settings.DefaultPointOptions);
        }

        public PointComputationOptionsDto CreateTransversal()
        {
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();
            return OptionsAssembler.ComputationOptionsToDto(settings.DefaultTransPointOptions);
        }

        public TensileTrackerOptionsDto CreateForTensileTracker()
        {
            // Unlike the other methods this ignores stored settings entirely and maps the defaults
            // of a fresh TensileTrackerOptions.
            var domain = new TensileTrackerOptions();
            return OptionsAssembler.MapTensileTrackerOptionsToDto(domain);
        }

        public MethodComputationOptionsDto CreateMethodDefault()
        {
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();
            return OptionsAssembler.GlobalComputationOptionsToDto(settings.DefaultMethodOptions);
        }

        public CorrespondenceFinderOptionsDto CreateCorrespondenceFinderDefault()
        {
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();
            return OptionsAssembler.CorrespondenceFinderOptionsDomainToDto(
                settings.DefaultCorrespondenceFinderOptions);
        }

        public ProbeDetectionOptionsDto CreateProbeDetectionOptionsDefault()
        {
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();
            // Chooses the option block that matches DefaultDetectionType; any other enum value
            // throws ArgumentOutOfRangeException, so a new detection type needs its own arm here.
            return settings.DefaultDetectionType switch
            {
                DetectionType.Circle =>
                    OptionsAssembler.ProbeDetectionOptionsToDto(settings.DefaultCirclePairDetectionOptions),
                DetectionType.SpecimenShapeAi =>
                    OptionsAssembler.ProbeDetectionOptionsToDto(settings.DefaultSpecimenAiDetectionOptions),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public CircleDetectionOptionsDto CreateCircleDetectionOptionsDefault()
        {
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();
            // Returns only the nested CircleDetectionOptions found inside the circle-pair options,
            // not the whole pair block.
            return OptionsAssembler.CircleDetectionOptionsToDto(settings.DefaultCirclePairDetectionOptions
                .CircleDetectionOptions);
        }

        public SpecimenAiDetectionOptionsDto CreateSpecimenAiDetectionOptionsDefault()
        {
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();
            return OptionsAssembler.ProbeDetectionOptionsToDto(settings.DefaultSpecimenAiDetectionOptions);
        }

        public (DicAreaColorScaleTypeDto, int) CreateDicAreaColorScaleDefault()
        {
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();
            // The colour scale type is converted to its DTO enum with ConvertTo, while the
            // discrete step count is passed through unchanged as the second tuple item.
            return (settings.DicAreaColorScaleType.ConvertTo<DicAreaColorScaleTypeDto>(),
                settings.DiscreteColorScaleSteps);
        }
    }
}
