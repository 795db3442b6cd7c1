/*
 * Deletes a custom value script from the repository by name and logs the removal. An unknown name
 * throws FileNotFoundException before Remove is called. Methods whose computed values refer to the
 * script are not changed by this handler.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Commands;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Scripts.Commands
{
    public class RemoveCustomValueScriptHandler : IQueueableRequestHandler<RemoveCustomValueScript>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(RemoveCustomValueScriptHandler));
        private readonly ICustomValueScriptRepository _repository;

        public RemoveCustomValueScriptHandler(ICustomValueScriptRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public Task Handle(RemoveCustomValueScript request, CancellationToken cancellationToken)
        {
            if (!_repository.Contains(request.CustomValueName))
            {
                throw new FileNotFoundException($"Custom value script '{request.CustomValueName}' not found.");
            }

            _repository.Remove(request.CustomValueName);
            // Logged only after Remove returns, so no message is written when the removal throws.
            Log.Info($"Custom value script '{request.CustomValueName}' has been removed.");

            return Task.CompletedTask;
        }
    }
}
