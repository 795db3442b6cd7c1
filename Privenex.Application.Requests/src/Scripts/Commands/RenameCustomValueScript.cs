/*
 * Immutable command carrying new and old script names plus a method ID. The constructor takes the
 * new name first, and since both are strings a swapped call still compiles.
 */
using Privenex.Application.Requests.Common;
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Scripts.Commands {
    public class RenameCustomValueScript : IMethodSpecificRequest {
        public RenameCustomValueScript(string newScriptName, string oldScriptName, string methodId) {
            NewScriptName = newScriptName;
            OldScriptName = oldScriptName;
            MethodId = methodId;
        }

        public string NewScriptName { get; }
        public string OldScriptName { get; }
        public string MethodId { get; }
    }
}
