/*
 * Answers every request with a new ScriptingService instance, so no instance is shared through
 * this handler; nothing in the request is read.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Application.Requests.Scripts.Services;
using Privenex.Application.Scripts.Services;
using Utility.QueueableRequest;

namespace Privenex.Application.Scripts.Queries
{
    public class
        GetScriptingServiceHandler : IQueueableRequestHandler<GetScriptingService, IScriptingService>
    {
        public Task<IScriptingService> Handle(GetScriptingService request, CancellationToken cancellationToken)
        {
            var result = new ScriptingService();
            return Task.FromResult<IScriptingService>(result);
        }
    }
}
