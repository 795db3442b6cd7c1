/*
 * Deletes the temporary measurement image-data and results folders, including everything under
 * them, when they exist. The folder size cache is invalidated only for the image-data folder.
 * Folders that are missing are skipped, so a repeated call does nothing further.
 */
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Utilities;
using MediatR;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    public class DeleteTemporaryRecordedDataHandler : IQueueableRequestHandler<DeleteTemporaryRecordedData>
    {
        private readonly IAppFilePaths _appFilePaths;
        private readonly IFolderSizeCache _folderSizeCache;

        public DeleteTemporaryRecordedDataHandler(IAppFilePaths appFilePaths, IFolderSizeCache folderSizeCache)
        {
            _appFilePaths = appFilePaths ?? throw new ArgumentNullException(nameof(appFilePaths));
            _folderSizeCache = folderSizeCache ?? throw new ArgumentNullException(nameof(folderSizeCache));
        }

        public Task Handle(DeleteTemporaryRecordedData request, CancellationToken cancellationToken)
        {
            if (Directory.Exists(_appFilePaths.TempMeasurementImageDataFolder))
            {
                // If this recursive delete throws, for example because a file is in use, the cache
                // is not invalidated and the results folder is left untouched.
                Directory.Delete(_appFilePaths.TempMeasurementImageDataFolder, recursive: true);
                _folderSizeCache.InvalidateFolder(_appFilePaths.TempMeasurementImageDataFolder);
            }

            if (Directory.Exists(_appFilePaths.TempMeasurementResultsFolder))
            {
                Directory.Delete(_appFilePaths.TempMeasurementResultsFolder, recursive: true);
            }

            // A completed Task<int> is returned as a plain Task; its value is never read.
            return Task.FromResult(default(int));
        }
    }
}
