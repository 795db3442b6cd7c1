/*
 * Starts computing measurements over the stored images of the open offline method, reporting
 * status through the measurement notification service. Preconditions are checked in order: an
 * offline method is open, it was not loaded from results, no method computer is running, reference
 * images can be obtained, and the probe setup supports the computation direction. Status then
 * moves from Starting, to Started in onStart, to an optional Error and then Stopped in onStop.
 * When onStop gets an exception it also publishes MeasurementFailedNotification. Progress values
 * are forwarded as PointConfirmer3dProgressNotification events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Infrastructure;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class StartOfflineMeasurementHandler : IQueueableRequestHandler<StartOfflineMeasurement>
    {
        private const bool IsPlayback = false;
        private const bool IsRealtimeMeasurement = false;

        private readonly IDomainApp _app;
        private readonly IMeasurementNotificationService _notificationService;

        public StartOfflineMeasurementHandler(IDomainApp app, IMeasurementNotificationService notificationService)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
        }

        public async Task Handle(StartOfflineMeasurement request, CancellationToken cancellationToken)
        {
            if (!(_app.Method is OfflineMethod method))
                throw new NotSupportedException("Offline method must be open.");

            if (method.ResultsInfo != null)
                throw new NotSupportedException("Offline method data loaded from results cannot be computed.");

            // A non-null MethodComputer counts as a run in progress, so a second start is refused.
            if (_app.MethodComputer != null)
                throw new InvalidOperationException("Measurement is already running.");

            // The images are fetched only to prove they can be obtained; the using block releases
            // the list right after the null check. A null ImagesAccessor also reaches the null
            // branch through the ?. operator.
            using (RetainableList<CameraImageB> referenceImages = method.ImagesAccessor?.GetImages(method.ReferenceIndex))
            {
                if (referenceImages == null)
                    throw new InvalidOperationException("Reference images are missing.");
            }

            if (!method.IsComputationDirectionSupported)
                throw new InvalidOperationException("The direction of computation is not supported with the current configuration of probes.");

            // Progress<T> invokes this callback on the synchronization context captured at
            // construction, or on the thread pool when there is none.
            var progress = new Progress<int>(value =>
            {
                EventNotifier.Publish(new PointConfirmer3dProgressNotification(value));
            });

            // initialize processing
            _notificationService.Notify(true, MeasurementStatusType.Starting, IsRealtimeMeasurement);

            // Starting has already been sent at this point, so a start call that throws is always
            // followed by Error and Stopped from the catch.
            try
            {
                await _app.StartOfflineMeasurement(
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
                        // Stopped is sent whether or not an exception arrived, and comes after
                        // Error when one did.
                        _notificationService.Notify(true, MeasurementStatusType.Stopped, IsRealtimeMeasurement);

                        if (ex != null)
                            EventNotifier.Publish(new MeasurementFailedNotification(ex));
                    },
                    progress
                ).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Error and Stopped are reported before the rethrow, so the caller still receives
                // the original exception.
                _notificationService.Notify(true, MeasurementStatusType.Error, IsRealtimeMeasurement);
                _notificationService.Notify(true, MeasurementStatusType.Stopped, IsRealtimeMeasurement);
                throw;
            }
        }
    }
}
