/*
 * Returns the size in megabytes of the files in a folder that match an image mask, computed by the
 * folder size cache. The request is checked before the cache is called, and the result is returned
 * as a completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Utilities;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
    public class GetTotalImageSizeInFolderHandler : IQueueableRequestHandler<GetTotalImageSizeInFolder, float>
    {
        private readonly IFolderSizeCache _folderSizeCache;

        public GetTotalImageSizeInFolderHandler(IFolderSizeCache folderSizeCache)
        {
            _folderSizeCache = folderSizeCache ?? throw new ArgumentNullException(nameof(folderSizeCache));
        }

        public Task<float> Handle(GetTotalImageSizeInFolder request, CancellationToken cancellationToken)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Null or empty folder and mask values are rejected with InvalidOperationException
            // rather than ArgumentException.
            if (string.IsNullOrEmpty(request.Folder))
            {
                throw new InvalidOperationException($"A folder must be specified.");
            }
            if (string.IsNullOrEmpty(request.ImageMask))
            {
                throw new InvalidOperationException($"An image mask must be specified.");
            }

            // Uses the overload that takes the image mask, unlike the record size lookups, which
            // pass only a folder.
            var size = _folderSizeCache.GetFolderSizeMb(request.Folder, request.ImageMask);
            return Task.FromResult(size);
        }
    }
}
