/*
 * Stops a running test through the API by awaiting the parameterless Handle inherited from
 * StopMeasurementHandlerBase.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Services;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Measurement.Services;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Domain.Common;
using MediatR;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexStopTestHandler 
        : StopMeasurementHandlerBase, IApiCommandHandler<PrivenexStopTest>
    {
        public PrivenexStopTestHandler(IDomainApp app, IRealtimeMeasurementNotificationService notificationService, IBatchMeasurementController batchMeasurementController) : base(app, notificationService, batchMeasurementController)
        {
        }

        public async Task Handle(PrivenexStopTest request, CancellationToken cancellationToken)
        {
               // Neither the request nor the cancellation token reaches the base Handle.
               await Handle().ConfigureAwait(false);
        }
    }
}
