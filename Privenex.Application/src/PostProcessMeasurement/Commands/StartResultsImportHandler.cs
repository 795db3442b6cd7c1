/*
 * Starts importing results into the open offline method, with the same status sequence as the
 * offline measurement start. Starting is sent first and Started in onStart; onStop sends Error
 * when an exception is passed, then Stopped, plus a MeasurementFailedNotification. Only two
 * preconditions are checked: an offline method is open and no method computer is running. There is
 * no check on ResultsInfo or reference images.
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
using Privenex.Infrastructure;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class StartResultsImportHandler : IQueueableRequestHandler<StartResultsImport>
    {
        private const bool IsPlayback = false;
        private const bool IsRealtimeMeasurement = false;

        private readonly IDomainApp _app;
        private readonly IMeasurementNotificationService _notificationService;

        public StartResultsImportHandler(IDomainApp app, IMeasurementNotificationService notificationService)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
        }

        public Task Handle(StartResultsImport request, CancellationToken cancellationToken)
        {
            if (!(_app.Method is OfflineMethod))
                throw new NotSupportedException("Offline method must be open.");

            if (_app.MethodComputer != null)
                throw new InvalidOperationException("Measurement is already running.");

            // inform about processing
            _notificationService.Notify(true, MeasurementStatusType.Starting, IsRealtimeMeasurement);

            try
            {
                // Nothing returned by StartResultsImport is awaited or kept. The catch therefore
                // covers only exceptions thrown during the call itself; errors handed to onStop
                // are reported there instead.
                _app.StartResultsImport(
                    // onStart
                    () =>
                    {
                        _notificationService.Notify(true, MeasurementStatusType.Started, IsRealtimeMeasurement);
                    },
                    // onStop
                    ex =>
                    {
                        // notify end of processing
                        if (ex != null)
                            _notificationService.Notify(true, MeasurementStatusType.Error, IsRealtimeMeasurement);
                        // In the failure path Stopped follows Error, in the same order as the
                        // catch below.
                        _notificationService.Notify(true, MeasurementStatusType.Stopped, IsRealtimeMeasurement);

                        if (ex != null)
                            EventNotifier.Publish(new MeasurementFailedNotification(ex));
                    }
                );
            }
            catch (Exception)
            {
                _notificationService.Notify(true, MeasurementStatusType.Error, IsRealtimeMeasurement);
                _notificationService.Notify(true, MeasurementStatusType.Stopped, IsRealtimeMeasurement);
                // Rethrown after both status notifications so the caller receives the original
                // exception.
                throw;
            }

            return Task.CompletedTask;
        }
    }
}
