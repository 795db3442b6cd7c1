/*
 * Switches results saving on or off in the config of the requested open method, which need not be
 * a realtime one. Requests for a method that is not open are ignored. Changes are refused while a
 * measurement computer is running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using MediatR;
using Utility.QueueableRequest;


namespace Privenex.Application.Measurement.Commands
{
    public class UpdateIsResultsSavingActiveHandler : IQueueableRequestHandler<UpdateIsResultsSavingActive>
    {
        private readonly IDomainApp _app;

        public UpdateIsResultsSavingActiveHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(UpdateIsResultsSavingActive request, CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out var method))
                return Task.CompletedTask;

            if (_app.MethodComputer != null)
                throw new InvalidOperationException("Cannot modify method while measurement is running.");

            // Only the flag is set and nothing is published, so other parts learn of the change
            // only by reading the config again.
            method.MethodConfig.IsResultsSavingActive = request.IsResultsSavingActive;

            return Task.CompletedTask;
        }
    }
}
