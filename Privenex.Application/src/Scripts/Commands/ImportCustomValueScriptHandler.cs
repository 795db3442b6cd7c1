/*
 * Adds a script file from a path the caller gives to the custom value script repository. Only the
 * file's existence is checked here; naming and storing the imported script is left to Import.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Commands;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;

namespace Privenex.Application.Scripts.Commands
{
    public class ImportCustomValueScriptHandler : IQueueableRequestHandler<ImportCustomValueScript>
    {
        private readonly ICustomValueScriptRepository _repository;

        public ImportCustomValueScriptHandler(ICustomValueScriptRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public Task Handle(ImportCustomValueScript request, CancellationToken cancellationToken)
        {
            // A missing source file raises InvalidOperationException, not FileNotFoundException,
            // the same as the export handler.
            if (!File.Exists(request.ImportFilePath))
            {
                throw new InvalidOperationException("Script import failed - the script file was not found.");
            }

            _repository.Import(request.ImportFilePath);

            return Task.CompletedTask;
        }
    }
}
