/*
 * Reports whether the domain app's open method is a RealtimeMethod; the type test gives false both
 * when no method is open and when the open method is of another type, while subclasses of
 * RealtimeMethod count as true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
    public class IsRealtimeMethodOpenHandler : IQueueableRequestHandler<IsRealtimeMethodOpen, bool>
    {
        private readonly IDomainApp _app;

        public IsRealtimeMethodOpenHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<bool> Handle(IsRealtimeMethodOpen request, CancellationToken cancellationToken)
        {
            return Task.FromResult(_app.Method is RealtimeMethod);
        }
    }
}
