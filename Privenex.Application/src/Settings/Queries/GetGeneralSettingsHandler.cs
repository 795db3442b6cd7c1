/*
 * Answers the general settings query by copying stored general settings into a GeneralSettingsDto.
 * It copies culture and decimal separator, the three measurement shortcuts, recording thresholds
 * and buffer limits, the UI refresh rate, and the logging and rendering flags. The result is built
 * synchronously and returned as an already completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Settings.Queries
{
    public class GetGeneralSettingsHandler : IQueueableRequestHandler<GetGeneralSettings, GeneralSettingsDto>
    {
        private readonly ISettingsRepository<GeneralSettings> _settingsRepository;

        public GetGeneralSettingsHandler(ISettingsRepository<GeneralSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ??
                                  throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task<GeneralSettingsDto> Handle(GetGeneralSettings request, CancellationToken cancellationToken)
        {
            // When TryLoad gives null, the defaults of a new GeneralSettings fill the DTO, so a
            // null result never reaches the copying below.
            var settings = _settingsRepository.TryLoad() ?? new GeneralSettings();

            var result = new GeneralSettingsDto
            {
                CultureName = settings.CultureName,
                DecimalSeparator = settings.DecimalSeparator,
                StartMeasurementShortcut = DomainToDto(settings.KeyboardSettings.StartMeasurementShortcut),
                StopMeasurementShortcut = DomainToDto(settings.KeyboardSettings.StopMeasurementShortcut),
                DetectMarkersShortcut = DomainToDto(settings.KeyboardSettings.DetectMarkersShortcut),
                CautionMin = settings.RecordingSettings.CautionMin,
                CriticalMin = settings.RecordingSettings.CriticalMin,
                MaxBufferMemoryMb = settings.RecordingSettings.MaxBufferMemoryMb,
                PreTriggerRecordingDelaySeconds = settings.RecordingSettings.PreTriggerRecordingDelaySeconds,
                ComputationQueueLengthSeconds = settings.RecordingSettings.ComputationQueueLengthSeconds,
                UiRefreshRateHz = settings.UiRefreshRateHz,
                VerboseLogging = settings.VerboseLogging,
                HwAcceleration = settings.HwAcceleration,
                OpenGlDebugging = settings.OpenGlDebugging,
                BatchUpdatesInSeriesGraph = settings.BatchUpdatesInSeriesGraph
            };

            return Task.FromResult(result);
        }

        /// <summary>
        /// Copies only the Win32 key code and modifier codes; kc must not be null, because its
        /// members are read directly.
        /// </summary>
        private static KeyCombinationDto DomainToDto(KeyCombination kc) => new KeyCombinationDto
        {
            Win32KeyCode = kc.Win32KeyCode,
            Win32Modifiers = kc.Win32ModifierCodes
        };
    }
}
