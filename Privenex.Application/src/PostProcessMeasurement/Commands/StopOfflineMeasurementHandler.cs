/*
 * Asks the app to stop a running offline computation. It needs an open offline method and a
 * non-null MethodComputer, and throws InvalidOperationException otherwise. It then sends one
 * status notification, calls RequestMeasurementStop, and returns without waiting for the
 * computation to end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class StopOfflineMeasurementHandler : IQueueableRequestHandler<StopOfflineMeasurement>
    {
        private const bool IsRealtimeMeasurement = false;

        private readonly IDomainApp _app;
        private readonly IMeasurementNotificationService _notificationService;

        public StopOfflineMeasurementHandler(IDomainApp app, IMeasurementNotificationService notificationService)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
        }

        public Task Handle(StopOfflineMeasurement request, CancellationToken cancellationToken)
        {
            // The method is only tested for being an OfflineMethod; it is not used further.
            var method = _app.Method as OfflineMethod;
            if (method == null)
                throw new InvalidOperationException("Offline method must be open.");

            if (_app.MethodComputer == null)
                throw new InvalidOperationException("Computation is not running.");

            // inform about processing
            _notificationService.Notify(true, MeasurementStatusType.Error, false);

            _app.RequestMeasurementStop();

            return Task.CompletedTask;
        }
    }
}
