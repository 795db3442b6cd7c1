/*
 * Exports the recorded data of the open offline method to a directory given in the API request. It
 * copies the export options into an ExportRecordedData command and hands that command to the
 * export handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexExportDataHandler : IApiCommandHandler<Requests.Api.Commands.PrivenexExportData>
    {
        private readonly IDomainApp _app;
        private readonly ExportRecordedDataHandler _exportRecordedDataHandler;

        public PrivenexExportDataHandler(IDomainApp app, ExportRecordedDataHandler exportRecordedDataHandler)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _exportRecordedDataHandler = exportRecordedDataHandler ?? throw new ArgumentNullException(nameof(exportRecordedDataHandler));
        }

        public Task Handle(Requests.Api.Commands.PrivenexExportData request, CancellationToken ct)
        {
            var method = _app.Method;

            // Export is allowed only for an offline method; a realtime method or no open method
            // throws.
            if (method is not OfflineMethod)
            {
                throw new InvalidOperationException("Offline method must be open.");
            }

            // The export is bound to the id of the method that is open now, not to an id supplied
            // by the API caller.
            var req = new ExportRecordedData(method.Id, request.ExportDirectory)
            {
                DicAreaExportType = request.DicAreaExportType,
                ExportSelectionNotAll = request.ExportSelectionNotAll
            };

            // The export handler's task is returned directly, so its completion and errors flow
            // back to the caller.
            return _exportRecordedDataHandler.Handle(req, ct);
        }
    }
}
