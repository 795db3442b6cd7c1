using System.Collections.Generic;
using System.Threading.Tasks;
using GalriNor.Types.Grid;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface ICameraModelImageStorageService
    {
        /// <summary>
        /// Saves the given image to the disk for later debugging.
        /// </summary>
        /// <param name="image">Image that will be saved.</param>
        /// <param name="fileSuffix">Suffix or a description of the image that will be added after camera index in the file name.</param>
        Task SaveImageAsync(ImageB image, string fileSuffix);

        /// <summary>
        /// Saves several images at once for later debugging.
        /// </summary>
        Task SaveDebugImagesAsync(IReadOnlyList<ImageB> images);

        /// <summary>
        /// Removes the stored images.
        /// </summary>
        Task ClearImagesAsync();
    }
}
