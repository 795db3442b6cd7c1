/*
 * Finds the stored point-data file of one saved results set and passes its path to Process.Start.
 * The request picks the 2D or 3D method repository, which yields a record repository for the named
 * method. That record repository resolves the results folder from the record and results names.
 * Only that folder is searched; subfolders are not.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using MediatR;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class OpenSavedResultsFileHandler : IRequestHandler<OpenSavedResultsFile>
    {
        private readonly IAppFilePaths _appFilePaths;
        /// <summary>
        /// Both repositories are held under the shared IOfflineMethodRepository interface, so
        /// Handle can pick either with one conditional expression.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public OpenSavedResultsFileHandler(
            IAppFilePaths appFilePaths,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _appFilePaths = appFilePaths;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
        }

        public Task Handle(OpenSavedResultsFile request, CancellationToken cancellationToken)
        {
            var repository = request.Is3d ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var recordRepository = repository.CreateRecordRepository(request.MethodName);
            var resultsFolder = recordRepository.GetResultsFolder(request.RecordName, request.ResultsName);

            var extension = "*." + _appFilePaths.ResultsPointDataFileExtension;
            // Directory.EnumerateFiles throws if the folder does not exist. When several files
            // match the pattern, the first one the file system enumerates is taken.
            var suitableFile = Directory.EnumerateFiles(resultsFolder, extension).FirstOrDefault();
            if (suitableFile == null)
                throw new InvalidOperationException("No suitable data file found in the specified results folder.");

            // The handler returns a completed task right after this call, so it does not wait on
            // the started process.
            Process.Start(suitableFile);

            return Task.CompletedTask;
        }
    }
}
