#region

using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;

#endregion

namespace Privenex.Application.Devices.Commands.LightControl;

/// <summary>
/// Handles the <see cref="ResetLightControlSettings"/> request (via the queueable request pipeline).
/// Resets the light control settings to their factory defaults.
/// </summary>
public class ResetLightControlSettingsHandler : IQueueableRequestHandler<ResetLightControlSettings>
{
    private readonly ISettingsRepository<LightControlSettings> _repository;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResetLightControlSettingsHandler"/> class.
    /// </summary>
    /// <param name="repository">Repository for configuration.</param>
    public ResetLightControlSettingsHandler(ISettingsRepository<LightControlSettings> repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Handles the reset request.
    /// </summary>
    /// <param name="request">Incoming request model.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public Task Handle(ResetLightControlSettings request, CancellationToken cancellationToken)
    {
        // Only persisted settings are reset. Devices already connected in the device manager are
        // not touched here.
        _repository.Reset();
        return Task.CompletedTask;
    }
}
