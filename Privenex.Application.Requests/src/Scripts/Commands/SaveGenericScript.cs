/*
 * A MediatR request without a response that carries one generic script document to be saved.
 */
using Privenex.Application.Requests.Scripts.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Scripts.Commands {
    public class SaveGenericScript : IRequest {
        public SaveGenericScript(GenericScriptDocumentDto script) {
            Script = script;
        }

        public GenericScriptDocumentDto Script { get; }
    }
}
