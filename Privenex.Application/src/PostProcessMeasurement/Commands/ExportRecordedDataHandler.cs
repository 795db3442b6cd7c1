/*
 * Writes every computed frame of an offline method through a measurement exporter while reporting
 * progress. After resolving the method and requiring both computed data and an image accessor, it
 * sets the progress range and builds postponed-flush export options. On a thread-pool task it then
 * creates the exporter, writes the header and writes one entry per computed index. Each entry
 * holds that frame's image id, its timestamp, its computed values and its computed probes.
 * Cancellation is checked before each index, and the exporter is disposed however the loop ends.
 */
using Privenex.Application.Common.Requests;
using Privenex.Application.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Outputs.Exporters;
using CameraLibrary.Common.ImageSource.RandomAccess;
using JetBrains.Annotations;
using MediatR;
using Utility.QueueableRequest;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers | ImplicitUseTargetFlags.WithInheritors)]
    public class ExportRecordedDataHandler : IRequestHandler<ExportRecordedData>, IQueueableRequestHandler<ExportRecordedData>
    {
        private readonly IDomainApp _app;
        private readonly IExporterFactory _exporterFactory;

        public ExportRecordedDataHandler(IDomainApp app, IExporterFactory exporterFactory)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _exporterFactory = exporterFactory ?? throw new ArgumentNullException(nameof(exporterFactory));
        }

        public async Task Handle(ExportRecordedData request, CancellationToken cancellationToken)
        {
            ExportOptions exportOptions;
            // An unresolved method returns silently, before either of the checks below and before
            // any progress is touched.
            if (!request.TryGetOfflineMethodIdentity(_app, out var method))
            {
                return;
            }

            if (method.DataStorage == null)
            {
                throw new InvalidOperationException("Data are not computed.");
            }

            if (method.ImagesAccessor == null)
            {
                throw new InvalidOperationException("ImageAccessor is not initialized.");
            }

            var dicAreaExportType = ExportOptionsAssembler.DicAreaExportTypeDtoToDomain(request.DicAreaExportType);
            if (request.Progress != null)
            {
                // EndIndex may lie below ReferenceIndex, so Min and Max order the range. For
                // example, reference 100 and end 0 give a range of 0 to 100.
                request.Progress.Min = Math.Min(method.ReferenceIndex, method.EndIndex);
                request.Progress.Max = Math.Max(method.ReferenceIndex, method.EndIndex);
            }

            exportOptions = new ExportOptions
            {
                Mode = DataExportMode.PostponedFlush,
                DicAreaExportType = dicAreaExportType,
                ExportPath = request.ExportPath,
                ExportSelectionNotAll = request.ExportSelectionNotAll
            };

            await Task.Run(() =>
            {
                // The using declaration disposes the exporter when the lambda exits, including the
                // early return on cancellation.
                using var exporter = _exporterFactory.CreateMeasurementExporter(method, exportOptions);
                exporter.WriteHeader();
                // Progress is updated about every tenth of the frame span, rounded, with a minimum
                // of 1. Example: indices 0 to 99 give 100 frames, 100 × 0.1 + 0.5 = 10.5, which
                // truncates to 10. A span of 5 frames gives 1.0, so every frame updates.
                var progressUpdateInterval = Math.Max((int)((Math.Abs(method.EndIndex - method.ReferenceIndex) + 1) * 0.1 + 0.5), 1);

                foreach (var measProcIndex in method.EnumerateComputedIndices())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    var imageInfo = method.ImagesAccessor.GetImageInfo(measProcIndex);
                    IReadOnlyDictionary<Domain.Methods.Values.ProbeValueId, Domain.Methods.Values.ComputedValue> computedValues = method.GetComputedValues(measProcIndex);

                    exporter.Write(imageInfo.Id, imageInfo.TimeStampSec, computedValues, method.DataStorage.ComputedProbes[measProcIndex]);

                    // The test uses the frame index itself, not a loop counter. With reference 0
                    // and an interval of 10, updates happen at indices 9, 19, 29 and so on.
                    if (request.Progress != null && (measProcIndex + 1) % progressUpdateInterval == 0)
                    {
                        // For a descending run the value is mirrored so it still rises from Min to
                        // Max. Example: reference 100, end 0, index 90 gives 100 − 90 + 0 = 10.
                        request.Progress.Value = method.EndIndex >= method.ReferenceIndex ? measProcIndex : method.ReferenceIndex - measProcIndex + method.EndIndex;
                    }
                }
            }, cancellationToken).ConfigureAwait(false);
        }
    }
}
