/*
 * Immutable command carrying a script name, its new unit and a method ID. It implements
 * IMethodSpecificRequest instead of IRequest directly, and no argument is null-checked.
 */
using Privenex.Application.Requests.Common;
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Scripts.Commands {
    public class ChangeCustomValueUnit : IMethodSpecificRequest {
        public ChangeCustomValueUnit(string scriptName, string unit, string methodId) {
            ScriptName = scriptName;
            Unit = unit;
            MethodId = methodId;
        }

        public string ScriptName { get; }
        public string Unit { get; }
        public string MethodId { get; }
    }
}
