/*
 * Checks that every stored input and output device configuration can be loaded, without keeping
 * the loaded values. ValidateDeviceConfigurations makes the same pass over each repository: it
 * loads every name returned by FindAll. When a load throws, it logs the entry's file path, marks
 * that entry invalid, and moves on. Input configurations are checked before output ones.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using MediatR;
using Utils.Logger;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands
{
    public class ValidateInputOutputDeviceConfigurationsHandler : IQueueableRequestHandler<ValidateInputOutputDeviceConfigurations>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ValidateInputOutputDeviceConfigurationsHandler));
        private readonly IRepository<IInputConfiguration> _inputRepository;
        private readonly IRepository<IOutputConfiguration> _outputRepository;

        public ValidateInputOutputDeviceConfigurationsHandler(IRepository<IInputConfiguration> inputRepository, IRepository<IOutputConfiguration> outputRepository)
        {
            _inputRepository = inputRepository ?? throw new ArgumentNullException(nameof(inputRepository));
            _outputRepository = outputRepository ?? throw new ArgumentNullException(nameof(outputRepository));
        }

        #region IRequestHandler

        public Task Handle(ValidateInputOutputDeviceConfigurations request, CancellationToken cancellationToken)
        {
            ValidateDeviceConfigurations(_inputRepository);
            ValidateDeviceConfigurations(_outputRepository);

            return Task.CompletedTask;
        }

        /// <summary>
        /// The method is generic so one loop serves both repositories; T must be a device
        /// configuration class.
        /// </summary>
        private static void ValidateDeviceConfigurations<T>(IRepository<T> repository)
            where T : class, IDeviceConfiguration
        {
            foreach (var deviceName in repository.FindAll())
            {
                try
                {
                    // The result is discarded; only whether Load throws matters.
                    repository.Load(deviceName);
                }
                catch (Exception ex)
                {
                    var path = repository.GetEntityFilePath(deviceName);
                    Log.Error("Failed to load " + path, ex);
                    // The entry is marked instead of the exception being rethrown, so one
                    // unreadable entry doesn't stop the pass over the rest.
                    repository.MarkAsInvalid(deviceName);
                }
            }
        }

        #endregion
    }
}
