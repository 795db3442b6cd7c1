/*
 * Handles a queued request to test an MCC analog-input configuration. The payload is mapped into
 * an MccInputConfiguration and handed to the base Handle. That method checks the license, finds
 * the device by the name below, and starts and stops it once with the mapped settings; nothing is
 * persisted.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.AnalogInput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using AutoMapper;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.AnalogInput
{
    // ReSharper disable once UnusedMember.Global
    public class TestMccAnalogInputConfigurationHandler : TestAnalogInputConfigurationHandler,
        IQueueableRequestHandler<TestMccAnalogInputConfiguration>
    {
        private readonly IMapper _mapper;

        public TestMccAnalogInputConfigurationHandler(
            InputDeviceLocator deviceLocator,
            ILicenseManager licenseManager,
            IMapper mapper)
            : base(deviceLocator, licenseManager)
        {
            _mapper = mapper;
        }

        /// <summary>
        /// The base class passes this name to the InputDeviceLocator to pick the MCC device
        /// instance.
        /// </summary>
        protected override string DeviceName => "MCC Analog Input";

        public async Task Handle(TestMccAnalogInputConfiguration request, CancellationToken cancellationToken)
        {
            var config = _mapper.Map<MccInputConfiguration>(request.Configuration);

            // The configuration-typed argument resolves to the protected base overload, not to
            // this handler method.
            await Handle(config);
        }
    }
}
