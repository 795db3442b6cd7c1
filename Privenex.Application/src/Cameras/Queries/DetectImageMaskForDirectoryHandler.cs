/*
 * Detects the image file mask used in a directory and returns it, together with the length of its
 * numbering part, as a DTO in a completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Utilities;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries;

public class DetectImageMaskForDirectoryHandler : IQueueableRequestHandler<DetectImageMaskForDirectory, ImageMaskDto>
{
    private readonly IImageMaskDetector _imageMaskDetector;

    public DetectImageMaskForDirectoryHandler(IImageMaskDetector imageMaskDetector)
    {
        _imageMaskDetector = imageMaskDetector ?? throw new ArgumentNullException(nameof(imageMaskDetector));
    }

    public Task<ImageMaskDto> Handle(DetectImageMaskForDirectory request, CancellationToken cancellationToken)
    {
        string imageFileMask = _imageMaskDetector.DetectImageMask(request.ImageDirectory, out int numberingLength);

        // A null mask means no mask was detected; the handler then returns a null DTO instead of
        // throwing, and the out numbering length is not used.
        ImageMaskDto result = null;
        if (imageFileMask != null)
        {
            result = new ImageMaskDto(imageFileMask, numberingLength);
        }

        return Task.FromResult(result);
    }
}
