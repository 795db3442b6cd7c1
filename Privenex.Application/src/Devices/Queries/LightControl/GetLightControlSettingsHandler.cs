/*
 * Reads the stored light control settings, or a new default LightControlSettings when none have
 * been saved. It copies only the two wait times, for automatic and manual shutter, into a
 * LightControlSettingsDto. The copy is written by hand rather than through a mapper, so any
 * further settings field reaches callers only once it is added to the initializer below.
 */
namespace Privenex.Application.Devices.Queries.LightControl
{
    using System.Threading;
    using System.Threading.Tasks;

    using Privenex.Application.Requests.Devices.Dtos;
    using Privenex.Application.Requests.Devices.Queries.LightControl;
    using Privenex.Domain.Devices.LightControl;
    using Privenex.Domain.Repositories;

    using Utility.QueueableRequest;

    /// <summary>
    /// Implements handling of <see cref="GetLightControlSettings"/> queries.
    /// </summary>
    public class GetLightControlSettingsHandler : IQueueableRequestHandler<GetLightControlSettings, LightControlSettingsDto>
    {
        private readonly ISettingsRepository<LightControlSettings> _settingsRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetLightControlSettingsHandler"/> class.
        /// </summary>
        /// <param name="settingsRepository">Settings repository.</param>
        public GetLightControlSettingsHandler(ISettingsRepository<LightControlSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository;
        }

        /// <inheritdoc/>
        public Task<LightControlSettingsDto> Handle(
            GetLightControlSettings request,
            CancellationToken cancellationToken)
        {
            // Exists is checked before Load, so a first run with nothing saved still answers with
            // the defaults of a new LightControlSettings.
            var config = _settingsRepository.Exists()
                ? _settingsRepository.Load()
                : new LightControlSettings();

            return Task.FromResult(
                new LightControlSettingsDto
                {
                    WaitBeforeStartWithAutoShutterMs = config.WaitBeforeStartWithAutoShutterMs,
                    WaitBeforeStartWithManualShutterMs = config.WaitBeforeStartWithManualShutterMs,
                });
        }
    }
}
