/*
 * MediatR command with no response value carrying template code as one string, unchecked for null.
 */
using MediatR;

namespace Privenex.Application.Requests.Scripts.Commands {
    public class SaveCustomValueTemplateScript : IRequest {
        public SaveCustomValueTemplateScript(string scriptTemplateCode) {
            ScriptTemplateCode = scriptTemplateCode;
        }

        public string ScriptTemplateCode { get; }
    }
}
