/*
 * Returns, as DTOs, the analog output ranges that the device named in Handle supports. The
 * request's configuration DTO is mapped to a domain configuration. The device is started with it
 * if it was stopped, asked for its ranges, and stopped again. A device that was already running is
 * queried as it is and left running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.AnalogOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices;
using AutoMapper;
using MediatR;
using System.Linq;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.AnalogOutput
{
    public class GetMccSupportedOutputRangesHandler : IQueueableRequestHandler<GetMccSupportedOutputRanges, MccAnalogRangeDto[]>
    {
        private readonly OutputDeviceLocator _deviceLocator;
        private readonly IMapper _mapper;

        public GetMccSupportedOutputRangesHandler(OutputDeviceLocator deviceLocator, IMapper mapper)
        {
            _deviceLocator = deviceLocator;
            _mapper = mapper;
        }

        public async Task<MccAnalogRangeDto[]> Handle(GetMccSupportedOutputRanges request, CancellationToken cancellationToken)
        {
            var configuration = _mapper.Map<MccOutputConfiguration>(request.Configuration);
            var outputDevice = _deviceLocator("MCC DAQ");
            // The general output device from the locator must be this concrete class to expose
            // GetSupportedRanges. Any other class throws.
            if (!(outputDevice is MccOutputDevice device))
            {
                throw new InvalidOperationException("Logic error - the device is of the wrong type!");
            }

            var wasRunning = outputDevice.IsRunning;
            if (!wasRunning)
            {
                // This temporary start uses the mapped configuration, which is ignored when the
                // device was already running.
                await outputDevice.StartAsync(configuration).ConfigureAwait(false);
            }

            // ToArray materialises the cast ranges before the device may be stopped below.
            var ranges = device.GetSupportedRanges().Select(r => (MccAnalogRangeDto)r).ToArray();

            if (!wasRunning)
            {
                await outputDevice.StopAsync().ConfigureAwait(false);
            }
            
            return ranges;
        }
    }
}
