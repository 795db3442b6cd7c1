/*
 * Returns the probe detection script from the script manager as a DTO, or null when the manager
 * provides none.
 */
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Application.Scripts.Dtos;
using Privenex.Domain.Scripts;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Scripts.Queries
{
  public class GetProbeDetectionScriptHandler:
    IQueueableRequestHandler<GetProbeDetectionScript, GenericScriptDocumentDto>
  {    
    private readonly IGenericScriptManager _scriptManager;

    public GetProbeDetectionScriptHandler(IGenericScriptManager scriptManager)
    {
      _scriptManager = scriptManager ?? throw new ArgumentNullException(nameof(scriptManager));
    }

    public Task<GenericScriptDocumentDto> Handle(
      GetProbeDetectionScript request, CancellationToken cancellationToken)
    {
      var script = _scriptManager.GetProbeDetectionScript();
      // A missing script comes back as a null result rather than an exception, so callers have to
      // check the response before using it.
      if(script == null)
        return Task.FromResult((GenericScriptDocumentDto)null);

      return Task.FromResult(ScriptDocumentAssembler.ScriptDocumentToDto(script));
    }
  }
}
