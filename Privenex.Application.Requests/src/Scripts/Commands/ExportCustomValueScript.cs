/*
 * Immutable MediatR command with no response value, carrying a script name and an export file
 * path; neither is null-checked.
 */
using MediatR;

namespace Privenex.Application.Requests.Scripts.Commands {
    public class ExportCustomValueScript : IRequest {
        public ExportCustomValueScript(string scriptName, string exportFilePath) {
            ScriptName = scriptName;
            ExportFilePath = exportFilePath;
        }

        public string ScriptName { get; }
        public string ExportFilePath { get; }
    }
}
