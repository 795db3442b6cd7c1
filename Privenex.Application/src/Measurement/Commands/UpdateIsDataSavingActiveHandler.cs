/*
 * Switches result saving on or off in the configuration of the method that the queued request
 * identifies. It is a no-op if that method is gone and refuses while a measurement is running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Commands;

public class UpdateIsDataSavingActiveHandler : IQueueableRequestHandler<UpdateIsDataSavingActive>
{
    private readonly IDomainApp _app;

    public UpdateIsDataSavingActiveHandler(IDomainApp app)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task Handle(UpdateIsDataSavingActive request, CancellationToken cancellationToken)
    {
        // The request may still be queued after its method was closed, so a lookup miss ends
        // quietly instead of throwing.
        if (!request.TryGetMethodIdentity(_app, out var method))
        {
            // edge case: old method was closed but request remained in queue
            return Task.CompletedTask;
        }

        // The flag is written directly into the method config, so changes are refused while a
        // measurement uses it.
        if (_app.MethodComputer != null)
        {
            throw new InvalidOperationException("Cannot modify method while measurement is running.");
        }

        // no dependencies and no events triggered
        method.MethodConfig.IsResultsSavingActive = request.IsDataSavingActive;
        return Task.CompletedTask;
    }
}
