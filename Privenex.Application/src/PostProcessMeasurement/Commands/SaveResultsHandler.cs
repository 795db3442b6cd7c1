/*
 * Exports the computed results of the open offline method as a new named results set. It first
 * checks that data and images exist, that the method was not itself loaded from results, and that
 * it has probes. The export then runs on a thread-pool task. Method info and a header are written
 * first. Then comes one row per computed image index, holding its image id, timestamp, computed
 * probes and custom values. Finally the recorded input values file is copied alongside. An
 * optional progress object receives the index range and is updated about every tenth of it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs.Exporters;
using CameraLibrary.Common.ImageSource.RandomAccess;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class SaveResultsHandler : IQueueableRequestHandler<SaveResults>
    {
        private readonly IDomainApp _app;
        private readonly IAppFilePaths _appFilePaths;
        private readonly IExporterFactory _exporterFactory;

        public SaveResultsHandler(IDomainApp app, IAppFilePaths appFilePaths, IExporterFactory exporterFactory)
        {
            _app = app;
            _appFilePaths = appFilePaths;
            _exporterFactory = exporterFactory;
        }

        public async Task Handle(SaveResults request, CancellationToken cancellationToken)
        {
            // A request whose identity check fails is ignored without an error.
            if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
                return;

            if (method.DataStorage == null)
                throw new InvalidOperationException("Data are not computed.");
            if (method.ImagesAccessor == null)
                throw new InvalidOperationException("ImageAccessor is not initialized.");
            if (method.ResultsInfo != null)
                throw new NotSupportedException("Method is loaded from computed results.");
            if (method.Probes.Count == 0)
                throw new NotSupportedException("Method does not have any probes to save the results for.");

            if (request.Progress != null)
            {
                // Min and Max are put in order because the end index may lie before the reference
                // index when computation runs backwards.
                request.Progress.Min = Math.Min(method.ReferenceIndex, method.EndIndex);
                request.Progress.Max = Math.Max(method.ReferenceIndex, method.EndIndex);
            }

            await Task.Run(() =>
            {
                // The using block disposes the exporter when it ends, including after cancellation
                // or when a write throws.
                using (var exporter = _exporterFactory.CreateResultsExporter(method, request.ResultsName))
                {
                    exporter.SaveMethodInfo();
                    exporter.WriteHeader();

                    // The step is about a tenth of the range length, rounded, and at least 1.
                    // Example: reference 0 and end 99 give length 100, so 100*0.1+0.5 = 10.5,
                    // truncated to step 10. Length 4 gives 0.9, truncated to 0, then raised to 1.
                    var progressStep = Math.Max((int)(1.0 * (Math.Abs(method.EndIndex - method.ReferenceIndex) + 1) * 0.1 + 0.5), 1);
                    foreach (var imageIndex in method.EnumerateComputedIndices())
                    {
                        // Cancellation ends the row loop, but the input values file is still
                        // copied and the exporter disposed. Task.Run itself throws if the token is
                        // cancelled before the task starts.
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        var imageInfo = method.ImagesAccessor.GetImageInfo(imageIndex);
                        // Only custom values go into this dictionary; probe values come from
                        // DataStorage.ComputedProbes.
                        var customValues = method.GetComputedValues(imageIndex)
                            .Where(item => item.Key.IsCustomValue)
                            .ToDictionary(item => item.Key, item => item.Value);

                        exporter.Write(imageInfo.Id, imageInfo.TimeStampSec, method.DataStorage.ComputedProbes[imageIndex], customValues);

                        // The test uses imageIndex + 1, so with step 10 the updates fall on
                        // indices 9, 19, 29 and so on.
                        if (request.Progress != null && ((imageIndex + 1) % progressStep) == 0)
                        {
                            // For a backward range the value is mirrored into Min..Max. With
                            // reference 99 and end 0, index 89 reports 99 - 89 + 0 = 10, so
                            // reported progress still rises as the export moves toward index 0.
                            request.Progress.Value = method.EndIndex >= method.ReferenceIndex ? imageIndex :
                                method.ReferenceIndex - imageIndex + method.EndIndex;
                        }
                    }

                    // copy recorded input values file
                    string recordedInputValuesFilePath = method.GetRecordedInputValuesFilePath(_appFilePaths);
                    // Without raising an error, the copy is skipped when the method gives no path
                    // or the file is absent.
                    if (!string.IsNullOrEmpty(recordedInputValuesFilePath) && File.Exists(recordedInputValuesFilePath))
                    {
                        exporter.CopyFileToExportDirectory(recordedInputValuesFilePath);
                    }
                }
            }, cancellationToken).ConfigureAwait(false);
        }
    }
}
