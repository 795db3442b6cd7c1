/*
 * Builds the list of input devices that are currently running, or an empty list when the license
 * lacks the device page feature. Each configuration name from the input repository is resolved to
 * a device through the locator delegate, and stopped devices are skipped. Each running device
 * becomes a DTO holding its name, its analog flag and one entry per channel, with a probe id built
 * from the device and channel names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries;
using Privenex.Domain.Devices;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Repositories;
using JetBrains.Annotations;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries
{
    [UsedImplicitly]
    public class GetRunningInputDevicesHandler : IQueueableRequestHandler<GetRunningInputDevices, IReadOnlyList<InputDeviceDto>>
    {
        private readonly IRepository<IInputConfiguration> _inputRepository;
        /// <summary>
        /// A delegate type that is called with a configuration name to obtain the matching input
        /// device.
        /// </summary>
        private readonly InputDeviceLocator _deviceLocator;
        private readonly ILicenseManager _licenseManager;

        public GetRunningInputDevicesHandler(IRepository<IInputConfiguration> inputRepository, InputDeviceLocator deviceLocator, ILicenseManager licenseManager)
        {
            _inputRepository = inputRepository ?? throw new ArgumentNullException(nameof(inputRepository));
            _deviceLocator = deviceLocator ?? throw new ArgumentNullException(nameof(deviceLocator));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        public Task<IReadOnlyList<InputDeviceDto>> Handle(GetRunningInputDevices request, CancellationToken cancellationToken)
        {
            var inputDevicesList = new List<InputDeviceDto>();

            // The license is checked before any repository or device lookup, so an unlicensed call
            // does no work and still returns a non-null list.
            if (!_licenseManager.IsFeatureAvailable(Feature.DevicePage))
            {
                // Device page not available: return empty list
                return Task.FromResult((IReadOnlyList<InputDeviceDto>)inputDevicesList);
            }

            // The repository yields configuration names, not devices, so each name has to go
            // through the locator.
            foreach (string configName in _inputRepository.FindAll())
            {
                IInputDevice inputDevice = _deviceLocator(configName);

                // Configured devices that are not running are left out entirely, so an idle device
                // produces no entry rather than an entry with no channels.
                if (inputDevice.IsRunning)
                {
                    List<InputDeviceChannelDto> channelDtos = GetChannelDtos(inputDevice);

                    var inputDeviceDto = new InputDeviceDto(inputDevice.Name, inputDevice.IsAnalog, channelDtos);
                    inputDevicesList.Add(inputDeviceDto);
                }
            }

            return Task.FromResult((IReadOnlyList<InputDeviceDto>)inputDevicesList);
        }


        private static List<InputDeviceChannelDto> GetChannelDtos(IInputDevice inputDevice)
        {
            if (inputDevice == null)
            {
                throw new ArgumentNullException(nameof(inputDevice));
            }

            // Each channel's probe id comes from the device name and channel name pair, so the
            // same channel name on two devices gets separate ids. The channel's default
            // description and unit are copied as they stand.
            return inputDevice.Channels.Select(ch => new InputDeviceChannelDto(
                ProbeValueId.CreateForInput(inputDevice.Name, ch.Name).ProbeId,
                ch.Name,
                ch.DefaultDescription,
                ch.DefaultUnit)).ToList();
        }
    }
}
