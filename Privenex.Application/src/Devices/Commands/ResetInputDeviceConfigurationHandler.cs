/*
 * Deletes the stored configuration of the input device named in the request from the input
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
    public class ResetInputDeviceConfigurationHandler : IRequestHandler<ResetInputDeviceConfiguration> 
    {
        private readonly IRepository<IInputConfiguration> _inputConfigurationRepository;

        public ResetInputDeviceConfigurationHandler(IRepository<IInputConfiguration> inputConfigurationRepository)
        {
            // The repository is null-checked at construction, so Handle uses it without further
            // checks.
            _inputConfigurationRepository = inputConfigurationRepository ?? throw new ArgumentNullException(nameof(inputConfigurationRepository));
        }

        #region IRequestHandler<ResetInputDeviceConfiguration>

        public Task Handle(ResetInputDeviceConfiguration request, CancellationToken cancellationToken)
        {
            // Removal is synchronous and a completed task is returned afterwards, so an exception
            // from Remove is thrown from Handle directly.
            _inputConfigurationRepository.Remove(request.InputDeviceName);

            return Task.FromResult(0);
        }

        #endregion
    }
}
