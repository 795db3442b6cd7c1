/*
 * MediatR command with no response value, carrying a custom value name without a null check.
 */
using MediatR;

namespace Privenex.Application.Requests.Scripts.Commands {
    public class RemoveCustomValueScript : IRequest {
        public RemoveCustomValueScript(string customValueName) {
            CustomValueName = customValueName;
        }

        public string CustomValueName { get; }
    }
}
