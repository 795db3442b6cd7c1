/*
 * Query returning, as a float, the total size of the images in a folder that match the given mask.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetTotalImageSizeInFolder : IRequest<float>
    {
        public GetTotalImageSizeInFolder(string folder, string imageMask)
        {
            Folder = folder;
            ImageMask = imageMask;
        }

        public string Folder { get; }
        public string ImageMask { get; }
    }
}
