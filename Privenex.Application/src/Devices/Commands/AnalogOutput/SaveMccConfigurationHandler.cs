/*
 * Handles a queued request to save an MCC analog-output configuration. The payload is mapped into
 * an MccOutputConfiguration and stored in the output-configuration repository. No license check is
 * made, and the whole operation runs synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.AnalogOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.AnalogOutput
{
    // ReSharper disable once UnusedMember.Global
    public class SaveMccConfigurationHandler : IQueueableRequestHandler<SaveMccConfiguration>
    {
        /// <summary>
        /// Shared output-configuration store; the MCC configuration is saved through the interface
        /// type.
        /// </summary>
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
        private readonly IMapper _mapper;

        public SaveMccConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository,
            IMapper mapper)
        {
            _outputConfigurationRepository = outputConfigurationRepository ??
                                             throw new ArgumentNullException(nameof(outputConfigurationRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public Task Handle(SaveMccConfiguration request, CancellationToken cancellationToken)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));

            // The target type decides the concrete configuration saved; the mapper's profile
            // governs how the request fields carry over.
            var config = _mapper.Map<MccOutputConfiguration>(request.Configuration);

            _outputConfigurationRepository.Save(config);

            // The method is synchronous, so exceptions from mapping or Save propagate immediately
            // instead of faulting the returned task.
            return Task.FromResult(0);
        }
    }
}
