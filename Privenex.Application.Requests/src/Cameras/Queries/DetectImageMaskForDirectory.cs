/*
 * MediatR query carrying one directory path and answered with an ImageMaskDto. The path is stored
 * without validation.
 */
using Privenex.Application.Requests.Cameras.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries;

public class DetectImageMaskForDirectory(string imageDirectory) : IRequest<ImageMaskDto>
{
    #region Methods

    public string ImageDirectory { get; } = imageDirectory;

    #endregion Methods
}
