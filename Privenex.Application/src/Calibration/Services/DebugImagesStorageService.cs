using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Types.Grid;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Privenex.Application.Calibration.Services
{
    /// <summary>
    /// Saves debug calibration preview images using the application storage convention.
    /// </summary>
    public class DebugImagesStorageService : IDebugImagesStorageService
    {
        /// <summary>
        /// Names look like "_debug-20240101-120000-000-0.bmp", with the image index as the last
        /// part.
        /// </summary>
        private const string FilePrefix = "_debug";
        private const string FileExtension = ".bmp";
        private const string TimeStampFormat = "yyyyMMdd-HHmmss-fff";

        private readonly IImageRepository<Calibration3D> _imageRepository;

        public DebugImagesStorageService(IImageRepository<Calibration3D> imageRepository)
        {
            this._imageRepository = imageRepository;
        }

        /// <summary>
        /// Saves the provided preview images to disk.
        /// The call returns after the images are written.
        /// </summary>
        /// <param name="images">Ordered preview images.</param>
        public async Task SaveImagesAsync(IReadOnlyList<ImageB> images)
        {
            // A single timestamp is taken for the whole batch so that one call's images share a
            // name and differ only by index. The invariant culture keeps the digits
            // culture-independent.
            string timeStamp = DateTime.Now.ToString(TimeStampFormat, CultureInfo.InvariantCulture);
            string[] fileNames = images
                .Select((_, index) => $"{FilePrefix}-{timeStamp}-{index}{FileExtension}")
                .ToArray();

            // Writes are sequential on a pool thread, in list order. An exception from the
            // repository faults the returned task.
            await Task.Run(() =>
            {
                for (int i = 0; i < images.Count; i++)
                {
                    this._imageRepository.SaveImage<byte>(images[i], fileNames[i]);
                }
            });
        }
    }
}
