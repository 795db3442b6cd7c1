/*
 * Resets only the correspondence finder options within the stored global tracking settings. It
 * loads the current settings, or uses a default instance when none are stored, then builds a new
 * GlobalTrackingSettings that copies every other value and takes freshly created default
 * correspondence finder options. The result is saved.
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
    public class ResetCorrespondenceFinderOptionsHandler : IQueueableRequestHandler<ResetCorrespondenceFinderOptions>
    {
        private readonly ISettingsRepository<GlobalTrackingSettings> _settingsRepository;

        public ResetCorrespondenceFinderOptionsHandler(ISettingsRepository<GlobalTrackingSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task Handle(ResetCorrespondenceFinderOptions request, CancellationToken cancellationToken)
        {
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();
            // These defaults fill the seventh constructor argument. The arguments are positional,
            // and several neighbouring ones are ints, so reordering them would silently swap
            // values instead of failing to compile.
            var defaultCorrespondenceFinderOptions = CorrespondenceFinderOptionsExtensions.CreateWithDefaults();

            // Остальные параметры подсчёта сохраняем, а параметры поиска соответствий сбрасываем по умолчанию.
            settings = new GlobalTrackingSettings(
                settings.DefaultMethodOptions,
                settings.DefaultPointOptions,
                settings.DefaultTransPointOptions,
                settings.DefaultDetectionType,
                settings.DefaultCirclePairDetectionOptions,
                settings.DefaultSpecimenAiDetectionOptions,
                defaultCorrespondenceFinderOptions,
                settings.ThreadCount,
                settings.DefaultAveragingSeconds,
                settings.DisplayDecimalPlaces,
                settings.ScaleDecimalPlaces,
                settings.DicAreaColorScaleType,
                settings.DiscreteColorScaleSteps);

            // Save stores the rebuilt instance; the loaded instance itself is left unmodified.
            _settingsRepository.Save(settings);

            return Task.CompletedTask;
        }
    }
}
