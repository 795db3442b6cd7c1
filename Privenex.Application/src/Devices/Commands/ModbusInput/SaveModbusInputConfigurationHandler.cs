/*
 * Saves a Modbus input configuration received in a queued request, after checking that the license
 * includes input devices. The request's configuration is mapped with AutoMapper to a
 * ModbusInputConfiguration and stored in the input configuration repository. No device is started
 * or reconfigured here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.ModbusInput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Sentinel.Licensing;
using Utility.QueueableRequest;
using Feature = Sentinel.Licensing.Feature;

namespace Privenex.Application.Devices.Commands.ModbusInput;

public class SaveModbusInputConfigurationHandler : IQueueableRequestHandler<SaveModbusInputConfiguration>
{
    public Task Handle(SaveModbusInputConfiguration request, CancellationToken cancellationToken)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Checked before mapping, so an unlicensed request neither maps nor saves anything.
        if (!_licenseManager.IsFeatureAvailable(Feature.InputDevices))
        {
            throw new InvalidOperationException("Currently used license does not support input devices.");
        }

        // The mapped type is the concrete Modbus configuration, which the repository stores
        // through its IInputConfiguration interface.
        var config = _mapper.Map<ModbusInputConfiguration>(request.Configuration);
        _configurationRepository.Save(config);
        // The value 0 carries no meaning; the call only yields an already completed task because
        // the work above is synchronous.
        return Task.FromResult(0);
    }

    /// <summary>
    /// Each dependency is required, and a null one fails at construction rather than later in
    /// Handle.
    /// </summary>
    public SaveModbusInputConfigurationHandler(IRepository<IInputConfiguration> configurationRepository, IMapper mapper,
        ILicenseManager licenseManager)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
    }

    private readonly IRepository<IInputConfiguration> _configurationRepository;
    private readonly IMapper _mapper;
    private readonly ILicenseManager _licenseManager;
}
