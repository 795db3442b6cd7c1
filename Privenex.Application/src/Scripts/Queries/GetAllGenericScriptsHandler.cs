/*
 * Returns every generic script document the script manager provides, converting each to a DTO and
 * wrapping the list in one response object.
 */
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Application.Scripts.Dtos;
using Privenex.Domain.Scripts;
using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Scripts.Queries
{
  public class GetAllGenericScriptsHandler:
    IQueueableRequestHandler<GetAllGenericScripts, GenericScriptsDto>
  {
    private readonly IGenericScriptManager _scriptManager;

    public GetAllGenericScriptsHandler(IGenericScriptManager scriptManager)
    {
      _scriptManager = scriptManager ?? throw new ArgumentNullException(nameof(scriptManager));
    }

    public Task<GenericScriptsDto> Handle(GetAllGenericScripts request, CancellationToken cancellationToken)
    {
      // ToList materialises the converted scripts, so the response holds finished DTOs rather than
      // a deferred query; with no scripts it carries an empty list.
      var scripts = _scriptManager
        .GetAll()
        .Select(ScriptDocumentAssembler.ScriptDocumentToDto)
        .ToList();

      return Task.FromResult(new GenericScriptsDto
      {
        Scripts = scripts
      });
    }
  }
}
