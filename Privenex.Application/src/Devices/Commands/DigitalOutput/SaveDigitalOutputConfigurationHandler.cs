/*
 * Saves a digital output configuration. The request's configuration is mapped with AutoMapper into
 * a DigitalOutputConfiguration and stored through the IOutputConfiguration repository, the same
 * repository type that the DOLI and HP Video save handlers write to. The constructor rejects a
 * null repository or mapper, and Handle rejects a null request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.DigitalOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.DigitalOutput
{
    public class SaveDigitalOutputConfigurationHandler : IQueueableRequestHandler<SaveDigitalOutputConfiguration>
    {
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
        private readonly IMapper _mapper;

        // ReSharper disable once SuggestBaseTypeForParameter
        public SaveDigitalOutputConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            IMapper mapper)
        {
            _outputConfigurationRepository = outputConfigurationRepository ??
                                             throw new ArgumentNullException(nameof(outputConfigurationRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public Task Handle(SaveDigitalOutputConfiguration request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The Map target type decides which concrete configuration class is stored for this
            // request.
            var doliConfiguration = _mapper.Map<DigitalOutputConfiguration>(request.Configuration);
            _outputConfigurationRepository.Save(doliConfiguration);

            // Handle is not async, so mapping and saving run synchronously, and their exceptions
            // are thrown directly instead of being placed in the returned task. Unlike the digital
            // input save, no license feature is checked first.
            return Task.CompletedTask;
        }
    }
}
