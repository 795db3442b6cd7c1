/*
 * Replaces the stored global tracking settings with values taken wholly from the request. Option
 * DTOs go through OptionsAssembler, enums go through ConvertTo and plain numbers are copied
 * unchanged, after which a new GlobalTrackingSettings is built and saved. Unlike the reset
 * handlers, nothing is loaded first. The thirteen constructor arguments are positional and must
 * follow the order the reset handlers use when they copy values back out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Domain.Computation;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using GalriNor.Tracking.Search.Stereo;
using MediatR;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.Settings.Commands
{
    public class SetGlobalTrackingSettingsHandler : IQueueableRequestHandler<SetGlobalTrackingSettings>
    {
        
        private readonly ISettingsRepository<GlobalTrackingSettings> _settingsRepository;
        
        public SetGlobalTrackingSettingsHandler(ISettingsRepository<GlobalTrackingSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }
        
        public Task Handle(SetGlobalTrackingSettings request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

	        GlobalComputationOptions defaultMethodOptions = OptionsAssembler.GlobalComputationOptionsDtoToDomain(request.Settings.DefaultMethodOptions);
	        // Primary options fill the second constructor slot, which the reset handlers read back
	        // as DefaultPointOptions. Trans options fill the third, read back as
	        // DefaultTransPointOptions.
	        PointComputationOptions defaultPrimaryOptions = OptionsAssembler.ComputationOptionsDtoToDomain(request.Settings.DefaultPrimaryOptions);
	        PointComputationOptions defaultTransOptions = OptionsAssembler.ComputationOptionsDtoToDomain(request.Settings.DefaultTransOptions);
	        
	        DetectionType defaultDetectionType = request.Settings.DefaultDetectionType.ConvertTo<DetectionType>();
	        // Both probe detection DTOs go through the same assembler method name, each producing
	        // its own options type.
	        CirclePairDetectionOptions defaultCirclesPairDetectionOptions = OptionsAssembler.ProbeDetectionOptionsDtoToDomain(request.Settings.DefaultCirclePairDetectionOptions);
	        SpecimenAiDetectionOptions defaultSpecimenAiDetectionOptions = OptionsAssembler.ProbeDetectionOptionsDtoToDomain(request.Settings.DefaultSpecimenAiDetectionOptions);
	        CorrespondenceFinderOptions defaultCorrespondenceFinderOptions = OptionsAssembler.CorrespondenceFinderOptionsDtoToDomain(request.Settings.DefaultCorrespondenceFinderOptions);
	        
	        // These numbers are copied unchanged from the request into their constructor slots.
	        int threadCount = request.Settings.ThreadCount;
	        double defaultAveragingSeconds = request.Settings.DefaultAveragingSeconds;
	        int displayDecimalPlaces = request.Settings.DisplayDecimalPlaces;
	        int scaleDecimalPlaces = request.Settings.ScaleDecimalPlaces;
	        int discreteColorScaleSteps = request.Settings.DiscreteColorScaleSteps;
	        
	        DicAreaColorScaleType dicAreaColorScaleType = request.Settings.DicAreaColorScaleType.ConvertTo<DicAreaColorScaleType>();
	        
	        // The color scale type comes before the discrete step count here, though they were
	        // read the other way round above; only the constructor order counts. The ints from
	        // thread count through scale decimal places would accept a swap silently.
	        var settings = new GlobalTrackingSettings(defaultMethodOptions,
		                                                defaultPrimaryOptions,
		                                                defaultTransOptions,
		                                                defaultDetectionType,
		                                                defaultCirclesPairDetectionOptions,
		                                                defaultSpecimenAiDetectionOptions,
		                                                defaultCorrespondenceFinderOptions,
		                                                threadCount,
		                                                defaultAveragingSeconds,
		                                                displayDecimalPlaces,
		                                                scaleDecimalPlaces,
		                                                dicAreaColorScaleType,
		                                                discreteColorScaleSteps);

            // Save replaces the stored instance as a whole.
            _settingsRepository.Save(settings);            
            
            return Task.CompletedTask;
        }
        
    }
}
