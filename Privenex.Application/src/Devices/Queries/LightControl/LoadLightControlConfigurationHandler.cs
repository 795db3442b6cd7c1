/*
 * Returns the saved configuration of one light control device as a LightControlConfigurationDto
 * built by AutoMapper. The device is picked by index from the Configurations list inside
 * LightControlSettings. When nothing has been saved, a new LightControlSettings is used, and the
 * range check runs against its list. The index is checked against stored configurations, not
 * connected devices, so a configuration can be read while its device is absent.
 */
namespace Privenex.Application.Devices.Queries.LightControl
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Privenex.Application.Requests.Devices.Dtos;
    using Privenex.Application.Requests.Devices.Queries.LightControl;
    using Privenex.Domain.Devices.LightControl;
    using Privenex.Domain.Repositories;

    using AutoMapper;

    using Utility.QueueableRequest;

    /// <summary>
    /// Implements handling of <see cref="LoadLightControlConfiguration"/> queries.
    /// </summary>
    public class LoadLightControlConfigurationHandler
        : IQueueableRequestHandler<LoadLightControlConfiguration, LightControlConfigurationDto>
    {
        private readonly ISettingsRepository<LightControlSettings> _settingsRepository;
        private readonly IMapper _mapper;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadLightControlConfigurationHandler"/> class.
        /// </summary>
        /// <param name="settingsRepository">Settings repository.</param>
        /// <param name="mapper">Mapper.</param>
        public LoadLightControlConfigurationHandler(
            ISettingsRepository<LightControlSettings> settingsRepository,
            IMapper mapper)
        {
            _settingsRepository = settingsRepository;
            _mapper = mapper;
        }

        /// <inheritdoc/>
        public Task<LightControlConfigurationDto> Handle(LoadLightControlConfiguration request, CancellationToken cancellationToken)
        {
            var config = _settingsRepository.Exists()
                ? _settingsRepository.Load()
                : new LightControlSettings();

            // Example: with three stored configurations, indices 0, 1 and 2 pass and 3 throws; if
            // the default settings hold an empty list, every index throws.
            if (request.DeviceIndex < 0 || request.DeviceIndex >= config.Configurations.Count)
                throw new IndexOutOfRangeException(nameof(request.DeviceIndex));

            var requestedConfig = config.Configurations[request.DeviceIndex];

            // Only the selected entry is mapped, not the whole settings object.
            return Task.FromResult(_mapper.Map<LightControlConfigurationDto>(requestedConfig));
        }
    }
}
