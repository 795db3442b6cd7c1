using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Repositories;
using GalriNor.Types.Grid;

namespace Privenex.Application.Calibration.Services
{
    /// <summary>
    /// Service for saving grid pattern images of a stereo camera.
    /// </summary>
    public class StereoCalibrationImageStorageService : IStereoCalibrationImageStorageService
    {
        /// <summary>
        /// Default file prefix.
        /// </summary>
        private const string DefaultFilePrefix = "_grid";

        /// <summary>
        /// The image saver instance.
        /// </summary>
        private readonly IImageRepository<Domain.Calibrations.Calibration3D> _imageRepository;

        /// <summary>
        /// Image Sequence number.
        /// </summary>
        private int _sequenceNumber;
        
        /// <summary>
        /// Prefix for image names.
        /// </summary>
        private string _filePrefix = DefaultFilePrefix;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public StereoCalibrationImageStorageService(IImageRepository<Domain.Calibrations.Calibration3D> imageRepository)
        {
            _imageRepository = imageRepository;
        }

        /// <summary>
        /// Sets the file prefix.
        /// </summary>
        public void SetFilePrefix(string filePrefix)
        {
            _filePrefix = filePrefix;
        }
        
        /// <summary>
        /// Asynchronously saves calibration grids.
        /// </summary>
        public async Task SaveImagesAsync(ImageB firstImage, ImageB secondImage, string fileSuffix)
        {
            // Interlocked gives concurrent saves distinct numbers, and both images of a pair share
            // the number.
            var sequence = Interlocked.Increment(ref _sequenceNumber);
            // The number is padded to three digits, e.g. 7 gives "_grid-007-0x.bmp"; the digit
            // after it is the camera index.
            var firstFileName = $"{_filePrefix}-{sequence:000}-0{fileSuffix}.bmp";
            var secondFileName = $"{_filePrefix}-{sequence:000}-1{fileSuffix}.bmp";
            await Task.Run(() =>
            {
                _imageRepository.SaveImage(firstImage, firstFileName);
                _imageRepository.SaveImage(secondImage, secondFileName);
            });
        }

        /// <summary>
        /// Asynchronously clears the number of placed grid pattern images and the image directory.
        /// </summary>
        public async Task ClearImagesAsync()
        {
            // Resetting the counter before clearing makes the next save start again at 001.
            _sequenceNumber = 0;
            await Task.Run(() => _imageRepository.ClearImages(_filePrefix));
        }
    }
}
