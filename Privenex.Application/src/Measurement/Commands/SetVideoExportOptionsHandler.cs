/*
 * Copies the request's video export options onto the open realtime method's measurement config in
 * place. Only the encoder is converted, to the domain VideoEncoder type; the codec is stored as
 * received. A missing open realtime method throws instead of being ignored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Measurement;
using MediatR;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.Measurement.Commands
{
    public class SetVideoExportOptionsHandler : IQueueableRequestHandler<SetVideoExportOptions>
    {
        private readonly IDomainApp _app;

        public SetVideoExportOptionsHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(SetVideoExportOptions request, CancellationToken cancellationToken)
        {
            if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
                throw new InvalidOperationException("Realtime method must be open.");

            var videoExportOptions = method.MeasurementConfig.VideoExportOptions;

            videoExportOptions.IsExportActive = request.ExportOptions.IsExportActive;
            videoExportOptions.ExportFilePath = request.ExportOptions.ExportFilePath;
            videoExportOptions.AppendTimestampToFilename = request.ExportOptions.AppendTimestampToFilename;
            // The encoder is the fourth field written, so a failing conversion leaves the active
            // flag, path and timestamp setting already updated and the codec unchanged.
            videoExportOptions.Encoder = request.ExportOptions.Encoder.ConvertTo<VideoEncoder>();
            videoExportOptions.Codec = request.ExportOptions.Codec;

            return Task.CompletedTask;
        }
    }
}
