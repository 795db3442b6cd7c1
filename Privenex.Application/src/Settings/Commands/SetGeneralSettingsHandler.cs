/*
 * Applies a general settings request onto the stored general settings. It loads the existing
 * instance, or creates one when none is stored, overwrites the values the request carries and
 * saves the result. Loading first keeps any stored property the request does not cover. The
 * keyboard and recording groups, however, are replaced with new objects built entirely from the
 * request. DtoToDomain turns each shortcut DTO into a KeyCombination.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using MediatR;
using Utility.QueueableRequest;
namespace Privenex.Application.Settings.Commands
{
    public class SetGeneralSettingsHandler : IQueueableRequestHandler<SetGeneralSettings>
    {
        private readonly ISettingsRepository<GeneralSettings> _settingsRepository;
        public SetGeneralSettingsHandler(ISettingsRepository<GeneralSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task Handle(SetGeneralSettings request, CancellationToken cancellationToken)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // берём существующие или создаём новые
            var settings = _settingsRepository.TryLoad() ?? new GeneralSettings();

            // переносим старые поля
            settings.CultureName = request.GeneralSettings.CultureName;
            settings.DecimalSeparator = request.GeneralSettings.DecimalSeparator;

            // A new KeyboardSettings is built, so no keyboard property left unassigned here is
            // kept from the stored settings.
            settings.KeyboardSettings = new KeyboardSettings
            {
                StartMeasurementShortcut = DtoToDomain(request.GeneralSettings.StartMeasurementShortcut),
                StopMeasurementShortcut = DtoToDomain(request.GeneralSettings.StopMeasurementShortcut),
                DetectMarkersShortcut = DtoToDomain(request.GeneralSettings.DetectMarkersShortcut)
            };

            // The recording group is likewise rebuilt from the request alone. The caution and
            // critical thresholds, the buffer limit and the two time spans are copied exactly as
            // given.
            settings.RecordingSettings = new RecordingSettings
            {
                CautionMin = request.GeneralSettings.CautionMin,
                CriticalMin = request.GeneralSettings.CriticalMin,
                MaxBufferMemoryMb = request.GeneralSettings.MaxBufferMemoryMb,
                PreTriggerRecordingDelaySeconds = request.GeneralSettings.PreTriggerRecordingDelaySeconds,
                ComputationQueueLengthSeconds = request.GeneralSettings.ComputationQueueLengthSeconds
            };

            settings.UiRefreshRateHz = request.GeneralSettings.UiRefreshRateHz;
            settings.VerboseLogging = request.GeneralSettings.VerboseLogging;
            settings.HwAcceleration = request.GeneralSettings.HwAcceleration;
            settings.OpenGlDebugging = request.GeneralSettings.OpenGlDebugging;

            settings.BatchUpdatesInSeriesGraph = request.GeneralSettings.BatchUpdatesInSeriesGraph;

            _settingsRepository.Save(settings);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Copies the key code and modifiers field for field; the DTO's Win32Modifiers lands in
        /// Win32ModifierCodes.
        /// </summary>
        private static KeyCombination DtoToDomain(Requests.Settings.Dtos.KeyCombinationDto dto)
        {
            return new KeyCombination
            {
                Win32KeyCode = dto.Win32KeyCode,
                Win32ModifierCodes = dto.Win32Modifiers
            };
        }

    }
}
