/*
 * Saves a custom value script from the request by building a repository entity with its name,
 * code, unit and associated method. No existence check is made here; whether an existing script
 * with the same name is replaced is up to Save.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Commands;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
using Utility.QueueableRequest;

namespace Privenex.Application.Scripts.Commands
{
    public class SaveCustomValueScriptHandler : IQueueableRequestHandler<SaveCustomValueScript>
    {
        private readonly ICustomValueScriptRepository _repository;

        public SaveCustomValueScriptHandler(ICustomValueScriptRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public Task Handle(SaveCustomValueScript request, CancellationToken cancellationToken)
        {
            // Name and code go through the constructor, and only unit, associated method id and
            // the 3D flag are copied on top of them.
            var entity = new CustomValueScriptEntity(request.Script.Name, request.Script.Code)
            {
                Unit = request.Script.Unit,
                AssociatedMethodId = request.Script.AssociatedMethodId,
                IsAssociatedMethod3D = request.Script.IsAssociatedMethod3D,
            };

            _repository.Save(entity);

            return Task.CompletedTask;
        }
    }
}
