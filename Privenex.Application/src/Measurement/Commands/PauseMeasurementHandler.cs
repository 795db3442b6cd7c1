/*
 * Pauses the running realtime measurement through the domain app, then tells subscribers through
 * the realtime measurement notification service. The handler completes synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using Privenex.Infrastructure;
using MediatR;

namespace Privenex.Application.Measurement.Commands
{
    public class PauseMeasurementHandler : IRequestHandler<PauseMeasurement>
    {
        private readonly IDomainApp _app;
        private readonly IRealtimeMeasurementNotificationService _notificationService;

        public PauseMeasurementHandler(IDomainApp app, IRealtimeMeasurementNotificationService notificationService)
        {
            // Both dependencies are required, so a missing one fails at construction rather than
            // on the first pause request.
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
        }

        public Task Handle(PauseMeasurement request, CancellationToken cancellationToken)
        {
            // The pause is applied before the notification, so listeners already see the
            // measurement paused; if pausing throws, no paused notice is sent.
            _app.PauseRealtimeMeasurement();

            _notificationService.NotifyPaused();

            return Task.CompletedTask;
        }
    }
}
