/*
 * Declares storage of stereo image pairs. The file prefix is set on its own, a suffix is given
 * with each saved pair, and an asynchronous call clears the images.
 */
using GalriNor.Types.Grid;
using System.Threading.Tasks;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IStereoCalibrationImageStorageService
    {
        void SetFilePrefix(string filePrefix);
        Task SaveImagesAsync(ImageB firstImage, ImageB secondImage, string fileSuffix);
        Task ClearImagesAsync();
    }
}
