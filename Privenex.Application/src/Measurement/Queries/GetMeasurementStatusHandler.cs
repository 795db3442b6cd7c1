/*
 * Reports whether playback mode is on and what the current measurement status is, both taken from
 * the measurement notification service, but only once a method is open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Queries {
public class GetMeasurementStatusHandler : IQueueableRequestHandler<GetMeasurementStatus, MeasurementStatusDto> {
    private readonly IDomainApp _app;
    private readonly IMeasurementNotificationService _notificationService;

    public GetMeasurementStatusHandler(IDomainApp app, IMeasurementNotificationService notificationService) {
        _app = app ?? throw new ArgumentNullException(nameof(app));
        _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
    }

    public Task<MeasurementStatusDto> Handle(GetMeasurementStatus request, CancellationToken cancellationToken) {
        // Unlike the computed-value queries, a missing method throws InvalidOperationException
        // instead of returning null. The resolved method itself is discarded.
        if (!request.TryGetMethodIdentity(_app, out _))
            throw new InvalidOperationException("Method must be open.");

        // Both values are read directly from the notification service, so they reflect bridator
        // state at the moment of the call.
        return Task.FromResult(new MeasurementStatusDto(_notificationService.IsInPlaybackMode, _notificationService.Status));
    }
}
}
