/*
 * Opens the point-data results file of a record's newest results with Process.Start. Is3d selects
 * the 2D or 3D repository. The first results folder name returned for the record is taken, and the
 * file inside it is named after the method plus the results extension. A record with no results
 * folders is a no-op.
 */
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class OpenLastSavedResultsFileHandler : IRequestHandler<OpenLastSavedResultsFile>
    {
        private readonly IAppFilePaths _appFilePaths;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public OpenLastSavedResultsFileHandler(
            IAppFilePaths appFilePaths,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _appFilePaths = appFilePaths;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
        }

        public Task Handle(OpenLastSavedResultsFile request, CancellationToken cancellationToken)
        {
            var repository = request.Is3d ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var recordRepository = repository.CreateRecordRepository(request.MethodName);
            // The first name is treated as the last saved, so the result depends on the order in
            // which GetAllResultsFolderNames returns names.
            var lastResultsFolder = recordRepository.GetAllResultsFolderNames(request.RecordName).FirstOrDefault();
            if (lastResultsFolder == null)
            {
                return Task.CompletedTask;
            }

            var lastResFolder = recordRepository.GetResultsFolder(request.RecordName, lastResultsFolder);
            // The extension is joined with a dot added here, so it is expected without a leading
            // dot. For example, method "Beam" with extension "ext" gives Beam.ext.
            var outputFile = Path.Combine(lastResFolder, request.MethodName + "." + _appFilePaths.ResultsPointDataFileExtension);
            // Whether the file exists is not checked before starting the process.
            Process.Start(outputFile);

            return Task.CompletedTask;
        }
    }
}
