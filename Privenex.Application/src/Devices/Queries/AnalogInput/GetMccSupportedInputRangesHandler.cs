/*
 * Reads the analog input ranges supported by the MCC input device and returns them as DTOs. After
 * the licence check, the request's configuration is mapped to an MccInputConfiguration, the device
 * is resolved by name through the locator delegate and must be an MccInputDevice, and it is
 * started only if idle, so its running state afterwards matches what it was before.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.AnalogInput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices;
using AutoMapper;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.AnalogInput
{
  public class
    GetMccSupportedInputRangesHandler :
      IQueueableRequestHandler<GetMccSupportedInputRanges, MccAnalogRangeDto[]>
  {
    private readonly InputDeviceLocator _deviceLocator;
    private readonly IMapper _mapper;
    private readonly ILicenseManager _licenseManager;

    public GetMccSupportedInputRangesHandler(InputDeviceLocator deviceLocator, IMapper mapper,
      ILicenseManager licenseManager)
    {
      _deviceLocator = deviceLocator;
      _mapper = mapper;
      _licenseManager = licenseManager;
    }

    public async Task<MccAnalogRangeDto[]> Handle(GetMccSupportedInputRanges request, CancellationToken cancellationToken)
    {
      // Reading ranges touches an input device, so the PrivenexInputs licence feature is checked
      // before anything else.
      if (_licenseManager.IsFeatureAvailable(Feature.PrivenexInputs) == false)
      {
        throw new InvalidOperationException(
          "Currently used license does not support input devices.");
      }

      // The mapped configuration only matters if the device has to be started here; a running
      // device keeps its current configuration.
      var deviceConfiguration = _mapper.Map<MccInputConfiguration>(request.Configuration);
      var inputDevice = _deviceLocator("MCC Analog Input");
      if (!(inputDevice is MccInputDevice mccInputDevice))
      {
        throw new InvalidOperationException("Logic error - the device is of the wrong type!");
      }

      // For example, an idle device is started, read and stopped again, while a running device is
      // only read and left running.
      var wasRunning = inputDevice.IsRunning;
      if (!wasRunning)
        await inputDevice.StartAsync(deviceConfiguration).ConfigureAwait(false);

      // ToArray materialises the ranges before StopAsync, so they are read while the device is
      // still running.
      var ranges = mccInputDevice.GetSupportedRanges().Select(r => (MccAnalogRangeDto)r).ToArray();
      if (!wasRunning)
        await inputDevice.StopAsync().ConfigureAwait(false);

      return ranges;
    }
  }
}
