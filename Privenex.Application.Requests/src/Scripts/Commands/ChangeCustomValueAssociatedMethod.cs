/*
 * Immutable MediatR command with no response value. It carries a script name, the ID of the method
 * to associate, and whether that method is 3D; no argument is checked for null.
 */
using Privenex.Application.Requests.Common;
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Scripts.Commands {
    public class ChangeCustomValueAssociatedMethod : IRequest {
        public ChangeCustomValueAssociatedMethod(string scriptName, string associatedMethodId, bool isAssociatedMethod3D) {
            ScriptName = scriptName;
            AssociatedMethodId = associatedMethodId;
            IsAssociatedMethod3D = isAssociatedMethod3D;
        }

        public string ScriptName { get; }
        public string AssociatedMethodId { get; }
        public bool IsAssociatedMethod3D { get; }
    }
}
