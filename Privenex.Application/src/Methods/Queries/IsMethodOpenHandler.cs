/*
 * Reports whether the domain app currently has any method open by checking its Method for null;
 * the request and token are not used, and the answer is returned as a completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
    public class IsMethodOpenHandler : IQueueableRequestHandler<IsMethodOpen, bool>
    {
        private readonly IDomainApp _app;

        public IsMethodOpenHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<bool> Handle(IsMethodOpen request, CancellationToken cancellationToken)
        {
            return Task.FromResult(_app.Method != null);
        }
    }
}
