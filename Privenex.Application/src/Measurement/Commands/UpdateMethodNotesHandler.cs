/*
 * Replaces the notes in the identified method's config with the request's text, but only while no
 * measurement runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Commands;

public class UpdateMethodNotesHandler : IQueueableRequestHandler<UpdateMethodNotes>, IRequestHandler<UpdateMethodNotes>
{
    private readonly IDomainApp _app;

    public UpdateMethodNotesHandler(IDomainApp app)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task Handle(UpdateMethodNotes request, CancellationToken cancellationToken)
    {
        // An unresolved method makes the call a no-op. This is checked before the running test, so
        // that case never throws.
        if (!request.TryGetMethodIdentity(_app, out var method))
        {
            return Task.CompletedTask;
        }

        // A non-null method computer means computation is active, so edits are refused.
        if (_app.MethodComputer != null)
        {
            throw new InvalidOperationException("Cannot modify method while measurement is running.");
        }

        method.MethodConfig.MethodNotes = request.MethodNotes;
        return Task.CompletedTask;
    }
}
