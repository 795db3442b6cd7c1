/*
 * MediatR command with no response value that wraps a whole script document by reference, without
 * a null check.
 */
using Privenex.Application.Requests.Scripts.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Scripts.Commands {
    public class SaveCustomValueScript : IRequest {
        public SaveCustomValueScript(CustomValueScriptDocumentDto script) {
            Script = script;
        }

        public CustomValueScriptDocumentDto Script { get; }
    }
}
