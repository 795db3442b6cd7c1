/*
 * Returns the recording mode and recording frame rate from the measurement config of the open
 * realtime method.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// Handler for <see cref="GetRecordingConfig"/>
    /// </summary>
    public class GetRecordingConfigHandler : IQueueableRequestHandler<GetRecordingConfig, RecordingConfigDto>
    {
        private readonly IDomainApp _app;

        /// <summary />
        public GetRecordingConfigHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        /// <summary />
        public Task<RecordingConfigDto> Handle(GetRecordingConfig request, CancellationToken cancellationToken)
        {
            // Reads the app's current method directly; the request's fields are not used. An
            // offline method and no method at all both give null here and are rejected.
            var method = _app.Method as RealtimeMethod;
            if (method == null)
            {
                throw new InvalidOperationException("A realtime method must be open!");
            }

            // The mode is copied by a plain enum cast, so the DTO enum and the domain enum must
            // keep matching underlying values.
            var result = new RecordingConfigDto
            {
                RecordingMode = (RecordingModeDto)method.MeasurementConfig.RecordingMode,
                RecordingFps = method.MeasurementConfig.RecordingFps
            };

            return Task.FromResult(result);
        }
    }
}
