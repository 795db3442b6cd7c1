/*
 * Copies a stored custom value script file to a path the caller chooses, replacing any file
 * already there. The repository supplies the file location, and the handler only checks that the
 * file exists before copying it.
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
    public class ExportCustomValueScriptHandler : IQueueableRequestHandler<ExportCustomValueScript>
    {
        private readonly ICustomValueScriptRepository _repository;

        public ExportCustomValueScriptHandler(ICustomValueScriptRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public Task Handle(ExportCustomValueScript request, CancellationToken cancellationToken)
        {
            var scriptFilePath = _repository.GetEntityFilePath(request.ScriptName);
            // Existence is tested on the resolved path rather than through Contains, so a name
            // with no file on disk fails here with InvalidOperationException.
            if (!File.Exists(scriptFilePath))
            {
                throw new InvalidOperationException("Script export failed - the script file was not found.");
            }

            // The true argument lets the copy replace an existing file at the export path.
            File.Copy(scriptFilePath, request.ExportFilePath, true);

            return Task.CompletedTask;
        }
    }
}
