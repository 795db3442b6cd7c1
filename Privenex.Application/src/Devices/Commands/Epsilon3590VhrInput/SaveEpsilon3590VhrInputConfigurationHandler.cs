#region

using System;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Privenex.Application.Requests.Devices.Commands.Epsilon3590VhrInput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using MediatR;
using Sentinel.Licensing;
using Utility.QueueableRequest;

#endregion

namespace Privenex.Application.Devices.Commands.Epsilon3590VhrInput;

/// <summary>
/// Handles the <see cref="SaveEpsilon3590VhrInputConfiguration"/> request (via the queueable request pipeline).
/// Verifies the license allows input devices, maps the configuration, and saves it.
/// </summary>
public class SaveEpsilon3590VhrInputConfigurationHandler : IQueueableRequestHandler<SaveEpsilon3590VhrInputConfiguration>
{
    private readonly IRepository<IInputConfiguration> _configurationRepository;
    private readonly IMapper _mapper;
    private readonly ILicenseManager _licenseManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="SaveEpsilon3590VhrInputConfigurationHandler"/> class.
    /// </summary>
    /// <param name="configurationRepository">Repository for input configurations.</param>
    /// <param name="mapper">Mapper between DTOs and domain models.</param>
    /// <param name="licenseManager">License manager used to check feature availability.</param>
    public SaveEpsilon3590VhrInputConfigurationHandler(IRepository<IInputConfiguration> configurationRepository, IMapper mapper, ILicenseManager licenseManager)
    {
        _configurationRepository = configurationRepository;
        _mapper = mapper;
        _licenseManager = licenseManager;
    }

    /// <summary>
    /// Handles the save configuration request.
    /// </summary>
    /// <param name="request">Contains the configuration to save.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>No result; completes when the configuration is saved.</returns>
    public Task Handle(SaveEpsilon3590VhrInputConfiguration request, CancellationToken cancellationToken)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }
        
        // The license is checked after the null check and before mapping, so an unlicensed request
        // saves nothing.
        if (_licenseManager.IsFeatureAvailable(Feature.App_Input_Device) == false)
        {
            throw new InvalidOperationException("Currently used license does not support device input.");
        }

        var configuration = _mapper.Map<Epsilon3590VhrInputConfiguration>(request.Configuration);
        _configurationRepository.Save(configuration);

        // This returns an already completed task, since the save is synchronous.
        return Task.FromResult(0);
    }
}
