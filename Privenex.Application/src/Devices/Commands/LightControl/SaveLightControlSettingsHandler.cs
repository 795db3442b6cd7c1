#region

using System.Linq;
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
/// Handles the <see cref="SaveLightControlSettings"/> request (via the queueable request pipeline).
/// Persists the light control settings (including auto-shutter delays) and the device configurations
/// to the settings repository.
/// </summary>
public class SaveLightControlSettingsHandler : IQueueableRequestHandler<SaveLightControlSettings>
{
    private readonly IMapper _mapper;
    private readonly ISettingsRepository<LightControlSettings> _settingsRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="SaveLightControlSettingsHandler"/> class.
    /// </summary>
    /// <param name="settingsRepository">Repository for light control settings.</param>
    /// <param name="mapper">Mapper between DTOs and domain models.</param>
    public SaveLightControlSettingsHandler(ISettingsRepository<LightControlSettings> settingsRepository, IMapper mapper)
    {
        _settingsRepository = settingsRepository;
        _mapper = mapper;
    }

    /// <summary>
    /// Handles the save settings request.
    /// </summary>
    /// <param name="request">Contains settings and configurations to persist.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>No result; completes when the settings are persisted.</returns>
    public Task Handle(SaveLightControlSettings request, CancellationToken cancellationToken)
    {
        // request.Settings and request.Configurations are not null-checked and would fail further
        // down.
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var settings = _settingsRepository.Exists()
            ? _settingsRepository.Load()
            : new LightControlSettings();

        // The casts to int truncate any fractional part and do not check for overflow. For
        // example, 1500.9 becomes 1500.
        settings.WaitBeforeStartWithAutoShutterMs = (int)request.Settings.WaitBeforeStartWithAutoShutterMs;
        settings.WaitBeforeStartWithManualShutterMs = (int)request.Settings.WaitBeforeStartWithManualShutterMs;

        // Map configurations from DTOs to domain models
        var configurations = request.Configurations
            .Select(c => _mapper.Map<LightControlConfiguration>(c))
            .ToList();

        settings.Configurations = configurations;
        // Other properties loaded from existing settings are preserved, because only the delays
        // and configurations are overwritten.
        _settingsRepository.Save(settings);

        // This returns an already completed task, since the save runs synchronously.
        return Task.FromResult(0);
    }
}
