/*
 * Answers the query for all custom value scripts. It asks the script manager for every loaded
 * script document, converts each to a DTO with ScriptDocumentAssembler and returns the list as an
 * already completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Application.Scripts.Dtos;
using Privenex.Domain.Scripts;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Scripts.Queries
{
    public class GetAllCustomValueScriptsHandler : IQueueableRequestHandler<GetAllCustomValueScripts, IList<CustomValueScriptDocumentDto>>
    {
        private readonly ICustomValueScriptManager _scriptManager;

        public GetAllCustomValueScriptsHandler(ICustomValueScriptManager scriptManager)
        {
            _scriptManager = scriptManager ?? throw new ArgumentNullException(nameof(scriptManager));
        }

        public Task<IList<CustomValueScriptDocumentDto>> Handle(GetAllCustomValueScripts request, CancellationToken cancellationToken)
        {
            // The work runs synchronously on the calling thread, and the cancellation token is
            // never consulted. Scripts that the manager failed to load are simply absent, so the
            // list can be shorter than the number of stored script files, or empty.
            IList<CustomValueScriptDocumentDto> result = _scriptManager.GetAll()
                                                                       .Select(ScriptDocumentAssembler.ScriptDocumentToDto)
                                                                       .ToList();

            return Task.FromResult(result);
        }
    }
}
