/*
 * MediatR command with no response value that carries only the import file path.
 */
using MediatR;

namespace Privenex.Application.Requests.Scripts.Commands {
    public class ImportCustomValueScript : IRequest {
        public ImportCustomValueScript(string importFilePath) {
            ImportFilePath = importFilePath;
        }

        public string ImportFilePath { get; }
    }
}
