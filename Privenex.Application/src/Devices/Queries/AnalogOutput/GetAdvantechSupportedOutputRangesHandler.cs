/*
 * Returns, as DTOs, the analog output ranges that the device named in Handle supports. AutoMapper
 * maps the request's configuration DTO to a domain configuration. The device is started with it
 * only if it wasn't already running, asked for its ranges, and then stopped again. This way its
 * running state matches what it was before the call.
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
    public class GetAdvantechSupportedOutputRangesHandler : IQueueableRequestHandler<GetAdvantechSupportedOutputRanges, AdvantechAnalogRangeDto[]>
    {
        private readonly OutputDeviceLocator _deviceLocator;
        private readonly IMapper _mapper;

        public GetAdvantechSupportedOutputRangesHandler(OutputDeviceLocator deviceLocator, IMapper mapper)
        {
            _deviceLocator = deviceLocator;
            _mapper = mapper;
        }

        public async Task<AdvantechAnalogRangeDto[]> Handle(GetAdvantechSupportedOutputRanges request, CancellationToken cancellationToken)
        {
            var configuration = _mapper.Map<AdvantechOutputConfiguration>(request.Configuration);
            var outputDevice = _deviceLocator("Advantech DAQ");
            // The locator returns the general output device type. The pattern match gives access
            // to GetSupportedRanges and throws if the name resolves to a different device class.
            if (!(outputDevice is AdvantechOutputDevice device))
            {
                throw new InvalidOperationException("Logic error - the device is of the wrong type!");
            }

            var wasRunning = outputDevice.IsRunning;
            if (!wasRunning)
            {
                // The device is started only for this query. A device that is already running
                // keeps its current configuration, and the mapped one goes unused.
                await outputDevice.StartAsync(configuration).ConfigureAwait(false);
            }

            // Each range is cast to the DTO type. ToArray forces the query to run now, while the
            // device is still running.
            var ranges = device.GetSupportedRanges().Select(r => (AdvantechAnalogRangeDto)r).ToArray();

            if (!wasRunning)
            {
                await outputDevice.StopAsync().ConfigureAwait(false);
            }
            
            return ranges;
        }
    }
}
