/*
 * Copies the request's data export options onto the open realtime method's measurement config,
 * converting the mode and DIC area export type to their domain enum types. Unlike handlers that
 * ignore a missing method, this one throws when no matching realtime method is open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using MediatR;
using Utility.QueueableRequest;
using Utils.Common.Extensions;


namespace Privenex.Application.Measurement.Commands
{
    public class SetDataExportOptionsHandler : IQueueableRequestHandler<SetDataExportOptions>
    {
        private readonly IDomainApp _app;

        public SetDataExportOptionsHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(SetDataExportOptions request, CancellationToken cancellationToken)
        {
            if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
                throw new InvalidOperationException("Realtime method must be open.");

            // The existing options object is changed in place, field by field, so if the second
            // conversion throws, Mode has already been overwritten.
            var dataExportOptions = method.MeasurementConfig.DataExportOptions;

            dataExportOptions.Mode = request.ExportOptions.Mode.ConvertTo<Domain.Outputs.Exporters.DataExportMode>();
            dataExportOptions.DicAreaExportType = request.ExportOptions.DicAreaExportType.ConvertTo<Domain.Outputs.Exporters.DicAreaExportType>();
            // The selection flag, export path and timestamp flag are copied as received, with no
            // check on the path.
            dataExportOptions.ExportSelectionNotAll = request.ExportOptions.ExportSelectionNotAll;
            dataExportOptions.ExportPath = request.ExportOptions.ExportPath;
            dataExportOptions.AppendTimestampToSelectionFilename = request.ExportOptions.AppendTimestampToSelectionFilename;

            return Task.CompletedTask;
        }
    }
}
