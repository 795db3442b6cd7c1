/*
 * Writes calibration grid images and debug images to an image repository, naming grid files from a
 * per-instance counter and debug files from a timestamp. SaveImageAsync and ClearImagesAsync share
 * the counter, so after a clear the numbering restarts at 001. The repository calls are
 * synchronous, and each method runs them on the thread pool through Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Types.Grid;

namespace Privenex.Application.Calibration.Services;

/// <summary>
/// Service that saves camera model calibration grid images.
/// </summary>
public class CameraModelImageStorageService : Requests.Calibration.Services.ICameraModelImageStorageService
{
    #region IMPLEMENTATION: ICameraModelImageStorageService

    #region DATA: CONSTANTS
    private const string FilePrefix = "_grid";
    private const string FileExtension = ".bmp";
    private const string DebugFilePrefix = "_debug";
    /// <summary>
    /// The stamp uses the invariant culture and has millisecond precision, so each batch of debug
    /// images gets its own stamp down to the millisecond.
    /// </summary>
    private const string TimeStampFormat = "yyyyMMdd-HHmmss-fff";
    #endregion


    #region DATA: Dependencies
    private readonly IImageRepository<CameraModelEntity> _imageRepository;
    #endregion

    #region DYNAMIC DATA
    /// <summary>
    /// The counter starts at zero, so the first saved grid image is numbered 1.
    /// </summary>
    private int _sequenceNumber;
    #endregion

    #region HELPERS
    /// <summary>
    /// Initializes a new instance of the <see cref="CameraModelImageStorageService"/> class.
    /// </summary>
    /// <param name="imageRepository">The image repository.</param>
    public CameraModelImageStorageService(IImageRepository<CameraModelEntity> imageRepository)
    {
        _imageRepository = imageRepository;
    }
    #endregion

    /// <inheritdoc/>
    public async Task SaveImageAsync(
        ImageB image,
        string fileSuffix)
    {
        // Interlocked gives concurrent callers distinct numbers; for example, number 7 with suffix
        // "_a" becomes "_grid-007_a.bmp", and number 1234 simply widens past three digits.
        var seqNumber = Interlocked.Increment(ref _sequenceNumber);
        var fileName =
            $"{FilePrefix}-{seqNumber:000}{fileSuffix}{FileExtension}";

        await Task.Run(() => _imageRepository.SaveImage(image, fileName));
    }

    /// <summary>
    /// Saves multiple images for debugging purposes.
    /// </summary>
    /// <param name="images">The images.</param>
    public async Task SaveDebugImagesAsync(
        IReadOnlyList<ImageB> images)
    {
        // Generate timestamp for filenames
        var timeStamp = DateTime.Now.ToString(TimeStampFormat, CultureInfo.InvariantCulture);
        // Debug names do not use the sequence counter; the list position is the last part, so the
        // names run "_debug-<stamp>-0.bmp", "-1", and so on.
        var fileNames = images
            .Select((_, index) => $"{DebugFilePrefix}-{timeStamp}-{index}{FileExtension}")
            .ToArray();
        // Images are saved one after another in list order, within a single background task.
        await Task.Run(() =>
        {
            for (var i = 0; i < images.Count; i++)
                _imageRepository.SaveImage(images[i], fileNames[i]);
        });
    }

    /// <inheritdoc />
    public async Task ClearImagesAsync()
    {
        // The counter is reset before the files are cleared, and only the grid prefix is passed to
        // the repository.
        _sequenceNumber = 0;
        await Task.Run(() => _imageRepository.ClearImages(FilePrefix));
    }
    #endregion
}
