/*
 * Loads an image from a file path using ImageBFactoryCv, after checking that the file exists.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using GalriNor.Common.Types;
using GalriNor.Types.Grid;
using Utility.QueueableRequest;
using File = System.IO.File;

namespace Privenex.Application.Cameras.Queries
{
    public class LoadImageFromFileHandler : IQueueableRequestHandler<LoadImageFromFile, ImageB>
    {
        public Task<ImageB> Handle(LoadImageFromFile request, CancellationToken cancellationToken)
        {
            // This check turns a missing path into FileNotFoundException carrying the path. A file
            // that disappears after the check still reaches the factory.
            if (!File.Exists(request.FullFilePath))
            {
                throw new System.IO.FileNotFoundException(@"File not found.", request.FullFilePath);
            }

            return Task.FromResult(ImageBFactoryCv.FromFile(request.FullFilePath));
        }
    }
}
