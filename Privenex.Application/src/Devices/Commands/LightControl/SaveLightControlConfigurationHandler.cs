#region

using System;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;

#endregion

namespace Privenex.Application.Devices.Commands.LightControl;

/// <summary>
/// Handles the <see cref="SaveLightControlConfiguration"/> request (via the queueable request pipeline).
/// Validates the device index, maps the incoming DTO to a <see cref="LightControlConfiguration"/>,
/// and persists the full settings.
/// </summary>
public class SaveLightControlConfigurationHandler : IQueueableRequestHandler<SaveLightControlConfiguration>
{
    private readonly IMapper _mapper;
    private readonly ISettingsRepository<LightControlSettings> _settingsRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="SaveLightControlConfigurationHandler"/> class.
    /// </summary>
    /// <param name="mapper">Mapper between DTOs and domain models.</param>
    /// <param name="settingsRepository">Repository for configuration.</param>
    public SaveLightControlConfigurationHandler(IMapper mapper, ISettingsRepository<LightControlSettings> settingsRepository)
    {
        _mapper = mapper;
        _settingsRepository = settingsRepository;
    }

    /// <summary>
    /// Handles the save configuration request.
    /// </summary>
    /// <param name="request">Contains the device index and the updated configuration.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public Task Handle(SaveLightControlConfiguration request, CancellationToken cancellationToken)
    {
        // Load is called without Exists, unlike the other handlers, so this needs existing
        // settings.
        var settings = _settingsRepository.Load();

        // Validate the device index
        if (request.DeviceIndex < 0 || request.DeviceIndex >= settings.Configurations.Count)
        {
            throw new IndexOutOfRangeException(nameof(request.DeviceIndex));
        }

        // The mapped configuration replaces the whole entry, so fields missing from the DTO are
        // not merged with the saved values.
        var configuration = _mapper.Map<LightControlConfiguration>(request.Configuration);

        // Update the configuration in settings
        settings.Configurations[request.DeviceIndex] = configuration;
        // Only persisted settings change. A connected device keeps running with its old
        // configuration until it is applied.
        _settingsRepository.Save(settings);

        return Task.CompletedTask;
    }
}
