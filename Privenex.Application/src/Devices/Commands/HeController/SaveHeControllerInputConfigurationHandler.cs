#region

using System;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Privenex.Application.Requests.Devices.Commands.HeController;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using MediatR;
using Sentinel.Licensing;
using Utility.QueueableRequest;

#endregion

namespace Privenex.Application.Devices.Commands.HeController;

/// <summary>
/// Handles the <see cref="SaveHeControllerInputConfiguration"/> request (via the queueable request pipeline).
/// Verifies the license allows input devices, maps the configuration, and saves it.
/// </summary>
public class SaveHeControllerInputConfigurationHandler : IQueueableRequestHandler<SaveHeControllerInputConfiguration>
{
    private readonly IRepository<IInputConfiguration> _configurationRepository;
    private readonly ILicenseManager _licenseManager;
    private readonly IMapper _mapper;

    /// <summary>
    /// Initializes a new instance of the <see cref="SaveHeControllerInputConfigurationHandler"/> class.
    /// </summary>
    /// <param name="configurationRepository">Repository for input configurations.</param>
    /// <param name="mapper">Mapper between DTOs and domain models.</param>
    /// <param name="licenseManager">License manager used to check feature availability.</param>
    public SaveHeControllerInputConfigurationHandler(
        IRepository<IInputConfiguration> configurationRepository,
        IMapper mapper,
        ILicenseManager licenseManager)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
    }

    /// <summary>
    /// Handles the save configuration request.
    /// </summary>
    /// <param name="request">Contains the configuration to save.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public Task Handle(SaveHeControllerInputConfiguration request, CancellationToken cancellationToken)
    {
        // The license is checked before mapping, so nothing is saved when the feature is missing.
        if (_licenseManager.IsFeatureAvailable(Feature.App_Input) == false)
        {
            throw new InvalidOperationException("Currently used license does not support input devices.");
        }

        // The concrete type is mapped and then stored through the shared input-configuration
        // repository.
        var configuration = _mapper.Map<HeControllerInputConfiguration>(request.Configuration);
        // This handler checks Feature.App_Input, while the Epsilon handlers check
        // Feature.App_Input_Device.
        _configurationRepository.Save(configuration);

        return Task.CompletedTask;
    }
}
