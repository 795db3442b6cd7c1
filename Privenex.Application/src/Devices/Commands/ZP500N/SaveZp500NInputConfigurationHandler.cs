/*
 * Handles a queued request to save a ZP-500N input configuration. After a null check it requires
 * the input-devices license feature, then maps the payload to a Zp500NInputConfiguration and
 * writes it to the input-configuration repository. The steps follow the base analog-input save
 * handler but are implemented directly here. Everything runs synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.ZP500N;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.ZP500N
{
    // ReSharper disable once UnusedMember.Global
    public class SaveZp500NInputConfigurationHandler :
        IQueueableRequestHandler<SaveZp500NInputConfiguration>
    {
        /// <summary>
        /// Shared input-configuration store, also used by the analog input and PixConnect save
        /// handlers.
        /// </summary>
        private readonly IRepository<IInputConfiguration> _configurationRepository;
        private readonly IMapper _mapper;
        private readonly ILicenseManager _licenseManager;

        public SaveZp500NInputConfigurationHandler(
            IRepository<IInputConfiguration> configurationRepository,
            IMapper mapper,
            ILicenseManager licenseManager)
        {
            _configurationRepository = configurationRepository ??
                                       throw new ArgumentNullException(nameof(configurationRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        public Task Handle(SaveZp500NInputConfiguration request, CancellationToken cancellationToken)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));

            // The license gate comes before mapping, so an unlicensed request raises
            // InvalidOperationException and nothing is mapped or saved.
            if (!_licenseManager.IsFeatureAvailable(Feature.InputDevices))
                throw new InvalidOperationException("Currently used license does not support input devices.");

            // Only after both guards pass is the payload converted to the concrete ZP-500N
            // configuration type.
            var config = _mapper.Map<Zp500NInputConfiguration>(request.Configuration);

            _configurationRepository.Save(config);

            // A completed task is returned because the save is synchronous; failures surface as
            // exceptions thrown directly from Handle.
            return Task.FromResult(0);
        }
    }
}
