/*
 * Opens the computed-data file saved for a named method from the temporary measurement results
 * folder.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using MediatR;

namespace Privenex.Application.Measurement.Commands;

public class OpenLiveSavedComputedDataFileHandler : IRequestHandler<OpenLiveSavedComputedDataFile>
{
    private readonly IAppFilePaths _appFilePaths;

    public OpenLiveSavedComputedDataFileHandler(IAppFilePaths appFilePaths)
    {
        _appFilePaths = appFilePaths;
    }

    public Task Handle(OpenLiveSavedComputedDataFile request, CancellationToken cancellationToken)
    {
        // The extension is joined after a dot. Example: method "M1" with extension "ext" gives the
        // path TempMeasurementResultsFolder/M1.ext.
        string filename = Path.Combine(_appFilePaths.TempMeasurementResultsFolder, $"{request.MethodName}.{_appFilePaths.SigmaPointDataFileExtension}");
        Process.Start(filename);
        return Task.CompletedTask;
    }
}
