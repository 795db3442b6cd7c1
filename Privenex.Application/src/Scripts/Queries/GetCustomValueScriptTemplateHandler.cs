/*
 * Builds a custom value script document from the stored template for the requested name, unit and
 * associated method, and returns it as a DTO. The script manager builds the document, and the
 * handler only maps the result through ScriptDocumentAssembler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Application.Scripts.Dtos;
using Privenex.Domain.Scripts;
using Utility.QueueableRequest;

namespace Privenex.Application.Scripts.Queries
{
    public class GetCustomValueScriptTemplateHandler : IQueueableRequestHandler<GetCustomValueScriptTemplate, CustomValueScriptDocumentDto>
    {
        private readonly ICustomValueScriptManager _scriptManager;

        public GetCustomValueScriptTemplateHandler(ICustomValueScriptManager scriptManager)
        {
            _scriptManager = scriptManager ?? throw new ArgumentNullException(nameof(scriptManager));
        }

        public Task<CustomValueScriptDocumentDto> Handle(GetCustomValueScriptTemplate request, CancellationToken ct)
        {
            var scriptDocument = _scriptManager.GetCustomValueScriptTemplate(request.CustomValueName, request.Unit, request.AssociatedMethodId, request.IsAssociatedMethod3D);
            // This resolves to the custom value overload, because that is the only overload that
            // returns CustomValueScriptDocumentDto; it also copies unit, associated method and
            // globals type.
            return Task.FromResult(ScriptDocumentAssembler.ScriptDocumentToDto(scriptDocument));
        }
    }
}
