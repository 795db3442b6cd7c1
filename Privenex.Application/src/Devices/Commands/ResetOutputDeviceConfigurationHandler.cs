/*
 * Deletes the stored configuration of the output device named in the request from the output
 * configuration repository. It is a plain MediatR request handler rather than a queueable one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands
{
    public class ResetOutputDeviceConfigurationHandler : IRequestHandler<ResetOutputDeviceConfiguration> 
    {
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;

        public ResetOutputDeviceConfigurationHandler(IRepository<IOutputConfiguration> outputConfigurationRepository)
        {
            // The repository is null-checked at construction, so Handle uses it without further
            // checks.
            _outputConfigurationRepository = outputConfigurationRepository ?? throw new ArgumentNullException(nameof(outputConfigurationRepository));
        }

        #region IRequestHandler<ResetOutputDeviceConfiguration>

        public Task Handle(ResetOutputDeviceConfiguration request, CancellationToken cancellationToken)
        {
            // Removal is synchronous and a completed task is returned afterwards, so an exception
            // from Remove is thrown from Handle directly.
            _outputConfigurationRepository.Remove(request.OutputDeviceName);

            return Task.FromResult(0);
        }

        #endregion
    }
}
