/*
 * Restores only the method computation options in the stored global tracking settings. It loads
 * the current settings, or a default instance when none are stored, then builds a new
 * GlobalTrackingSettings with GlobalComputationOptions.CreateWithDefaults() in the first slot and
 * every other value copied, and saves it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Domain.Computation;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Settings.Commands
{
    public class ResetMethodComputationOptionsHandler : IQueueableRequestHandler<ResetMethodComputationOptions>
    {
        private readonly ISettingsRepository<GlobalTrackingSettings> _settingsRepository;

        public ResetMethodComputationOptionsHandler(ISettingsRepository<GlobalTrackingSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task Handle(ResetMethodComputationOptions request, CancellationToken cancellationToken)
        {
            // If nothing was stored yet, the fallback supplies a default-constructed instance, so
            // the copied values are its defaults instead of a null dereference.
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();

            // Остальные параметры подсчёта сохраняем, а параметры подсчёта сбрасываем по умолчанию
            settings = new GlobalTrackingSettings(
                GlobalComputationOptions.CreateWithDefaults(),
                settings.DefaultPointOptions,
                settings.DefaultTransPointOptions,
                settings.DefaultDetectionType,
                settings.DefaultCirclePairDetectionOptions,
                settings.DefaultSpecimenAiDetectionOptions,
                settings.DefaultCorrespondenceFinderOptions,
                settings.ThreadCount,
                settings.DefaultAveragingSeconds,
                settings.DisplayDecimalPlaces,
                settings.ScaleDecimalPlaces,
                settings.DicAreaColorScaleType,
                settings.DiscreteColorScaleSteps);
            
            // The constructor arguments are positional and include several ints in a row, so they
            // must keep the order the other tracking handlers use, or values would swap without a
            // compile error.
            _settingsRepository.Save(settings);

            return Task.CompletedTask;
        }
    }
}
