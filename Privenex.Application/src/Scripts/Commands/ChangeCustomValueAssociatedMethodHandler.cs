/*
 * Ties a stored custom value script to a method by loading the script, setting the method id and
 * the 3D flag, and saving it back. The work runs synchronously and a completed task is returned.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Commands;
using Privenex.Domain.Repositories;
using MediatR;

namespace Privenex.Application.Scripts.Commands
{
    public class ChangeCustomValueAssociatedMethodHandler : IRequestHandler<ChangeCustomValueAssociatedMethod>
    {
        private readonly ICustomValueScriptRepository _repository;

        public ChangeCustomValueAssociatedMethodHandler(ICustomValueScriptRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public Task Handle(ChangeCustomValueAssociatedMethod request, CancellationToken cancellationToken)
        {
            // Checking first turns an unknown name into FileNotFoundException before any load is
            // attempted.
            if (!_repository.Contains(request.ScriptName))
            {
                throw new FileNotFoundException($"Requested script '{request.ScriptName}' not found.");
            }
            var script = _repository.Load(request.ScriptName);
            // Both fields always take the request's values; nothing is merged with what was
            // stored.
            script.AssociatedMethodId = request.AssociatedMethodId;
            script.IsAssociatedMethod3D = request.IsAssociatedMethod3D;
            _repository.Save(script);

            return Task.CompletedTask;
        }
    }
}
