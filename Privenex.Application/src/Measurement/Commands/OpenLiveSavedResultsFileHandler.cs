/*
 * Opens the live measurement's saved point-data results file through the operating system. The
 * path is built from the temporary measurement results folder, the request's method name and the
 * configured results file extension. The handler completes synchronously.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using MediatR;

namespace Privenex.Application.Measurement.Commands
{
    public class OpenLiveSavedResultsFileHandler : IRequestHandler<OpenLiveSavedResultsFile>
    {
        private readonly IAppFilePaths _appFilePaths;

        public OpenLiveSavedResultsFileHandler(IAppFilePaths appFilePaths)
        {
            _appFilePaths = appFilePaths;
        }

        public Task Handle(OpenLiveSavedResultsFile request, CancellationToken cancellationToken)
        {
            // The file name is the method name, a dot, then the extension, so the extension
            // setting is expected without its own leading dot; for method "M1" and extension "txt"
            // the file opened is M1.txt in the temporary folder.
            Process.Start(Path.Combine(_appFilePaths.TempMeasurementResultsFolder,
                $"{request.MethodName}.{_appFilePaths.ResultsPointDataFileExtension}"));

            return Task.CompletedTask;
        }
    }
}
