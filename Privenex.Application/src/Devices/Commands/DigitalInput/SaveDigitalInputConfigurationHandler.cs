/*
 * Persists a digital input configuration received as a queueable request. After checking the
 * request and the input-device license feature, it maps the request's configuration with
 * AutoMapper into a DigitalInputConfiguration and saves it through the input configuration
 * repository. The three dependencies are set once in the constructor, which rejects null for each,
 * and are only read afterwards. Nothing is started or tested here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.DigitalInput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using MediatR;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.DigitalInput
{
    public class SaveDigitalInputConfigurationHandler : IQueueableRequestHandler<SaveDigitalInputConfiguration>
    {
        private readonly IRepository<IInputConfiguration> _configurationRepository;
        private readonly IMapper _mapper;
        private readonly ILicenseManager _licenseManager;

        // ReSharper disable once SuggestBaseTypeForParameter
        public SaveDigitalInputConfigurationHandler(
            IRepository<IInputConfiguration> configurationRepository,
            IMapper mapper,
            ILicenseManager licenseManager)
        {
            _configurationRepository = configurationRepository ??
                                       throw new ArgumentNullException(nameof(configurationRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        public Task Handle(SaveDigitalInputConfiguration request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The license check runs before mapping, so when the InputDevices feature is
            // unavailable nothing is saved and the caller gets an InvalidOperationException.
            if (!_licenseManager.IsFeatureAvailable(Feature.InputDevices))
            {
                throw new InvalidOperationException("Currently used license does not support input devices.");
            }

            var configuration = _mapper.Map<DigitalInputConfiguration>(request.Configuration);
            _configurationRepository.Save(configuration);

            // Handle is not async, so mapping and saving run synchronously and any exception they
            // raise is thrown straight from Handle rather than carried in the returned task, which
            // is already completed.
            return Task.FromResult(0);
        }
    }
}
