/*
 * Saves a generic script by copying the request's script name and code into a new script entity
 * and passing it to the script repository.
 */
using Privenex.Application.Requests.Scripts.Commands;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Scripts.Commands
{
  public class SaveGenericScriptHandler:
  IQueueableRequestHandler<SaveGenericScript>
  {
    private readonly IGenericScriptRepository _repository;

    public SaveGenericScriptHandler(IGenericScriptRepository repository)
    {
      _repository = repository ?? throw new ArgumentNullException(nameof(repository));
    }

    public Task Handle(SaveGenericScript request, CancellationToken cancellationToken)
    {
      // The entity is built from name and code alone, so any other data on the request's script is
      // not stored.
      var script = new ScriptEntity(request.Script.Name, request.Script.Code);
      _repository.Save(script);

      return Task.CompletedTask;
    }
  }
}
