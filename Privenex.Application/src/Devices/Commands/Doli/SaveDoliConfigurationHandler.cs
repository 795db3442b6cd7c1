/*
 * Saves a DOLI configuration. The request's configuration is mapped with AutoMapper into a
 * DoliConfiguration and stored through the IOutputConfiguration repository that the other output
 * save handlers also use. The constructor rejects a null repository or mapper, and Handle rejects
 * a null request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.Doli;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.Doli
{
    public class SaveDoliConfigurationHandler : IQueueableRequestHandler<SaveDoliConfiguration>
    {
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
        private readonly IMapper _mapper;

        // ReSharper disable once SuggestBaseTypeForParameter
        public SaveDoliConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            IMapper mapper)
        {
            _outputConfigurationRepository = outputConfigurationRepository ??
                                             throw new ArgumentNullException(nameof(outputConfigurationRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public Task Handle(SaveDoliConfiguration request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The Map target type decides that a DoliConfiguration, rather than another output
            // configuration class, is what gets stored.
            var doliConfiguration = _mapper.Map<DoliConfiguration>(request.Configuration);
            _outputConfigurationRepository.Save(doliConfiguration);

            // The work above is synchronous, so the returned task is already completed and any
            // mapping or saving exception is thrown straight from Handle.
            return Task.FromResult(0);
        }
    }
}
