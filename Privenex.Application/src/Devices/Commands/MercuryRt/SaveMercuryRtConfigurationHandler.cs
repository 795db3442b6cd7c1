/*
 * Saves a Mercury RT output configuration sent with a queued request. Handle maps the request's
 * configuration to a domain MercuryRtConfiguration with AutoMapper and stores it in the output
 * configuration repository.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.MercuryRt;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.MercuryRt
{
    public class SaveMercuryRtConfigurationHandler : IQueueableRequestHandler<SaveMercuryRtConfiguration>
    {
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
        private readonly IMapper _mapper;

        public SaveMercuryRtConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository,
            IMapper mapper)
        {
            _outputConfigurationRepository = outputConfigurationRepository ?? throw new ArgumentNullException(nameof(outputConfigurationRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public Task Handle(SaveMercuryRtConfiguration request, CancellationToken cancellationToken)
        {
            // A null request is rejected before mapping, so the mapper never sees a missing
            // request.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            // The mapped MercuryRtConfiguration is stored through the repository typed to
            // IOutputConfiguration.
            var configuration = _mapper.Map<MercuryRtConfiguration>(request.Configuration);
            _outputConfigurationRepository.Save(configuration);
            // The save call is not awaited, so an already completed Task produced by FromResult(0)
            // is returned.
            return Task.FromResult(0);
        }
    }
}
