/*
 * Resumes a paused realtime measurement through the domain app, then notifies subscribers through
 * the realtime measurement notification service. It mirrors the pause handler and completes
 * synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using MediatR;

namespace Privenex.Application.Measurement.Commands
{
    public class ResumeMeasurementHandler : IRequestHandler<ResumeMeasurement>
    {
        private readonly IDomainApp _app;
        private readonly IRealtimeMeasurementNotificationService _notificationService;

        public ResumeMeasurementHandler(IDomainApp app, IRealtimeMeasurementNotificationService notificationService)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
        }

        public Task Handle(ResumeMeasurement request, CancellationToken cancellationToken)
        {
            // Resuming comes first, so if the domain call throws, the exception propagates and no
            // resumed notice goes out.
            _app.ResumeRealtimeMeasurement();

            _notificationService.NotifyResumed();

            return Task.CompletedTask;
        }
    }
}
