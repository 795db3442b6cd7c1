using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Infrastructure;
using CameraLibrary.Common.ImageSource.RandomAccess;
using MathNet.Numerics.LinearAlgebra.Double;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    /// <summary>
    /// A handler <see cref="SaveComputedData"/> handling the request of the measurer application.
    /// </summary>
    public class SaveComputedDataHandler : IQueueableRequestHandler<SaveComputedData>
    {
        /// <summary>
        /// A domain application instance.
        /// </summary>
        private readonly IDomainApp _app;

        /// <summary>
        /// An exporter factory instance.
        /// </summary>
        private readonly IExporterFactory _exporterFactory;

        private readonly IAppFilePaths _appFilePaths;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="app">A domain application.</param>
        /// <param name="exporterFactory">An exporter factory instance.</param>
        public SaveComputedDataHandler(IDomainApp app, IExporterFactory exporterFactory, IAppFilePaths appFilePaths)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _exporterFactory = exporterFactory ?? throw new ArgumentNullException(nameof(exporterFactory));
            _appFilePaths = appFilePaths;
        }

        /// <summary>
        /// Saves the computed data to the binary file including the complete information.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A void task.</returns>
        public async Task Handle(SaveComputedData request, CancellationToken cancellationToken)
        {
            // A request that does not resolve to an offline method is ignored without error.
            if (request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method) == false)
            {
                return;
            }

            // Saving requires computed probes, because each exported frame reads from
            // DataStorage.ComputedProbes.
            if (method.DataStorage == null)
                throw new InvalidOperationException("Data are not computed.");

            // The accessor supplies each frame's id and time stamp, so it must exist before export
            // starts.
            if (method.ImagesAccessor == null)
                throw new InvalidOperationException("ImageAccessor is not initialized.");

            if (request.Progress != null)
            {
                // The progress range uses absolute frame indices, and Value is set to i, not to a
                // count.
                request.Progress.Min = method.ReferenceIndex;
                request.Progress.Max = method.EndIndex;
            }

             await Task.Run(() =>
             {
                 // The exporter is disposed even when the loop stops early on cancellation, so a
                 // partial export is still closed.
                 using (var exporter = _exporterFactory.CreateBinaryDataExporter(method, true))
                 {
                     exporter.SaveMethodInfo();
                     // This is about a tenth of the frame range, rounded, and at least 1. For
                     // example, frames 0..99 give 10, and frames 0..3 give 1.
                     int progressReportFactor = Math.Max((int)((method.EndIndex - method.ReferenceIndex + 1) * 0.1 + 0.5), 1); // <= report progress only 10 times during the save onto HDD

                     // The loop walks frames by ComputationStep, so with a step above 1 only every
                     // step-th frame is written.
                     for (int i = method.ReferenceIndex; i <= method.EndIndex; i += method.ComputationStep)
                     {
                         // Cancellation ends the loop quietly; the recorded input values file is
                         // still copied afterwards.
                         if (cancellationToken.IsCancellationRequested)
                             break;

                         var imageInfo = method.ImagesAccessor.GetImageInfo(i);

                         exporter.Write(imageInfo.Id, imageInfo.TimeStampSec, method.DataStorage.ComputedProbes[i]);

                         // The test is on (i + 1), so progress fires on absolute frame numbers;
                         // with a step above 1, some multiples may never be hit.
                         if (request.Progress != null && (i + 1) % progressReportFactor == 0)
                             request.Progress.Value = i;
                     }

                     // Copy the recorded input values file to the export directory.
                     var recordedInputValuesFilePath = method.GetRecordedInputValuesFilePath(_appFilePaths);
                     // The input values file is optional, and an empty path or a missing file is
                     // skipped.
                     if (!string.IsNullOrEmpty(recordedInputValuesFilePath) && File.Exists(recordedInputValuesFilePath))
                     {
                         exporter.CopyFileToExportDirectory(recordedInputValuesFilePath, null);
                     }
                 }
             },cancellationToken).ConfigureAwait(false);
        }
    }
}
