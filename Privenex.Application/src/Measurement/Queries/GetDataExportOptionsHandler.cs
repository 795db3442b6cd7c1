/*
 * Answers a data export options query for the open realtime method by reading the export settings
 * from its measurement config and mapping them onto a DataExportOptionsDto.
 */
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Domain.Common;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.Measurement.Queries
{
    public class GetDataExportOptionsHandler : IQueueableRequestHandler<GetDataExportOptions, DataExportOptionsDto>
    {
        private readonly IDomainApp _app;

        public GetDataExportOptionsHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<DataExportOptionsDto> Handle(GetDataExportOptions request, CancellationToken cancellationToken)
        {
            // Without an open realtime method there are no settings to read, so the request fails
            // instead of returning defaults.
            if (!request.TryGetRealtimeMethodIdentity(_app, out var rtMethod))
                throw new InvalidOperationException("Realtime method must be open.");

            var opts = rtMethod.MeasurementConfig.DataExportOptions;

            // The two enum settings are converted with ConvertTo to their DTO enum types and the
            // rest are copied as they are; the result is returned as an already completed task.
            return Task.FromResult(new DataExportOptionsDto
            {
                Mode = opts.Mode.ConvertTo<Application.Requests.Methods.Dtos.DataExportModeDto>(),
                DicAreaExportType = opts.DicAreaExportType.ConvertTo<Application.Requests.PostProcessMeasurement.Dtos.DicAreaExportTypeDto>(),
                ExportSelectionNotAll = opts.ExportSelectionNotAll,
                ExportPath = opts.ExportPath,
                AppendTimestampToSelectionFilename = opts.AppendTimestampToSelectionFilename
            });
        }
    }
}
