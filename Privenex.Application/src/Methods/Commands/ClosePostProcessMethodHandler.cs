/*
 * Closes the currently open offline method and announces it with a closing notification before the
 * close and a closed notification after it. If the request does not resolve to an open offline
 * method, the handler returns without doing anything.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Infrastructure;
using Utils.Logger;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    public class ClosePostProcessMethodHandler
        : IQueueableRequestHandler<ClosePostProcessMethodCommand>
    {
        private readonly IDomainApp _app;

        public ClosePostProcessMethodHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(ClosePostProcessMethodCommand request, CancellationToken cancellationToken)
        {
            if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
            {
                return Task.CompletedTask;
            }

            // The id and Is3D are read from the method reference obtained before CloseMethod and
            // reused for the closed notification after it.
            string methodId = method.Id;
            Log.Info($"Closing method '{methodId}'...");

            EventNotifier.Publish(new MethodClosingNotification(methodId, method.Is3D));
            _app.CloseMethod();
            EventNotifier.Publish(new MethodClosedNotification(methodId, method.Is3D));

            return Task.CompletedTask;
        }

        static readonly ILogger Log = LogManager.GetLogger(typeof(ClosePostProcessMethodHandler));
    }
}
