/*
 * Copies the video export options from the open real-time method's measurement configuration into
 * a new DTO, field by field.
 */
namespace Privenex.Application.Measurement.Queries
{
    using Privenex.Application.Common.Requests;
    using Privenex.Application.Requests.Measurement.Dtos;
    using Privenex.Application.Requests.Measurement.Queries;
    using Privenex.Domain.Common;
    using System.Threading;
    using System.Threading.Tasks;
    using Utility.QueueableRequest;
    using Utils.Common.Extensions;

    public class GetVideoExportOptionsHandler : IQueueableRequestHandler<GetVideoExportOptions, VideoExportOptionsDto>
    {
        private readonly IDomainApp _app;

        public GetVideoExportOptionsHandler(IDomainApp app) =>
            _app = app;

        public Task<VideoExportOptionsDto> Handle(GetVideoExportOptions request, CancellationToken cancellationToken)
        {
            // Unlike the boolean queries, which return a default value, this query treats a
            // missing real-time method as an error.
            if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
                throw new System.InvalidOperationException("Realtime method must be open.");

            var options = method.MeasurementConfig.VideoExportOptions;
            // The DTO is a separate object, so changes made to it later do not reach the domain
            // options.
            var optionsDto = new VideoExportOptionsDto()
            {
                IsExportActive = options.IsExportActive,
                ExportFilePath = options.ExportFilePath,
                AppendTimestampToFilename = options.AppendTimestampToFilename,
                Encoder = options.Encoder.ConvertTo<VideoEncoderDto>(),
                Codec = options.Codec
            };

            return Task.FromResult(optionsDto);
        }
    }
}
