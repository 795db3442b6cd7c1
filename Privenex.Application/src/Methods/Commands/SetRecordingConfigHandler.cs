/*
 * Copies the recording mode and recording frame rate from the request onto the measurement config
 * of the open realtime method. It fails when no method is open or the open method is not realtime.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;

using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    public class SetRecordingConfigHandler : IQueueableRequestHandler<Application.Requests.Methods.Commands.SetRecordingConfig>, IRequestHandler<Application.Requests.Methods.Commands.SetRecordingConfig>
    {
        public SetRecordingConfigHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(Application.Requests.Methods.Commands.SetRecordingConfig request, CancellationToken cancellationToken)
        {
            if (!(_app.Method is RealtimeMethod realtimeMethod))
            {
                throw new InvalidOperationException("A realtime method must be open!");
            }
            
            // The DTO's mode is cast directly to the domain enum, so the two enums must share
            // numeric values. The frame rate is copied as given.
            realtimeMethod.MeasurementConfig.RecordingMode = (global::Privenex.Domain.Measurement.RecordingMode)request.RecordingConfig.RecordingMode;
            realtimeMethod.MeasurementConfig.RecordingFps = request.RecordingConfig.RecordingFps;
            
            return Task.CompletedTask;
        }
        private readonly IDomainApp _app;
    }
}
