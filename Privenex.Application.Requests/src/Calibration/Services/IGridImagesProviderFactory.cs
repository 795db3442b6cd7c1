using Privenex.Application.Requests.Cameras.Dtos;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IGridImagesProviderFactory
    {
        /// <summary>
        /// Folders and masks are given as lists of matching order.
        /// </summary>
        IGridImagesProvider Create(IReadOnlyList<string> imageFolders, IReadOnlyList<ImageMaskDto> imageMasks);

        /// <summary>
        /// Live grid images of the cameras of cameraInfo, for as long as the cameras run.
        /// </summary>
        IGridImagesProvider Create(Dtos.ICameraInfo cameraInfo);
    }
}
