/*
 * Averages a fixed number of camera frames per area of interest into one 8-bit reference image
 * each. Each call to AddImages adds one image per area into a 16-bit accumulator and records that
 * frame's id and timestamp. Once BalancedImageCount calls have been made, ComputeBalancedReference
 * divides each accumulator by that count and copies the result into a new byte image. So the order
 * must be: construct, call AddImages exactly BalancedImageCount times, then compute. The list
 * order of AddImages input, the accumulators and the sizes passed in all match by index.
 */
using System;
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using GalriNor.Common.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Computation;

public class BalancedReferenceComputer : IDisposable
{
    private readonly DisposableList<ImageU16> _balancedReferenceImages;

    /// <summary>
    /// Overwritten on every AddImages call, so the computed references carry the id and timestamp
    /// of the last frame added for each area.
    /// </summary>
    private readonly double[] _lastImageTimeStamps;

    private readonly int[] _lastImageIds;

    private int _balancedReferenceImagesReceived;

    public BalancedReferenceComputer(int balancedImageCount, IReadOnlyList<Size2I> aoiSizes)
    {
        BalancedImageCount = balancedImageCount;
        _balancedReferenceImages = new DisposableList<ImageU16>();

        var count = aoiSizes.Count;
        _lastImageIds = new int[count];
        _lastImageTimeStamps = new double[count];
        var al = new ImageU16[count];
        for (int i = 0; i < count; i++)
        {
            al[i] = new ImageU16(aoiSizes[i], true);
        }

        _balancedReferenceImages = new DisposableList<ImageU16>(al);
    }

    public int BalancedImageCount { get; }

    /// <summary>
    /// Becomes true after exactly BalancedImageCount AddImages calls; any further AddImages call
    /// throws.
    /// </summary>
    public bool IsReadyToCompute => _balancedReferenceImagesReceived == BalancedImageCount;

    public void AddImages(IReadOnlyList<CameraImageB> cameraImages)
    {
        if (IsReadyToCompute)
            throw new InvalidOperationException("All balanced reference images have already been received.");

        if (cameraImages.Count != _balancedReferenceImages.Count)
            throw new ArgumentException("The number of camera images must match the number of balanced reference images.");

        // Counted before the images are added, so one call counts as one frame set for every area.
        _balancedReferenceImagesReceived++;

        for (int i = 0; i < cameraImages.Count; i++)
        {
            _lastImageIds[i] = cameraImages[i].Id;
            _lastImageTimeStamps[i] = cameraImages[i].TimeStampSec;
            // With BalancedImageCount 4 and pixel readings 200, 210, 190 and 200, the accumulator
            // holds 800.
            GridCvOperations.Add(_balancedReferenceImages[i], cameraImages[i].Image); // Cumulative addition among casts is not as efficient as cv addition
        }
    }

    public DisposableList<CameraImageB> ComputeBalancedReference()
    {
        if (!IsReadyToCompute)
            throw new InvalidOperationException("Not all balanced reference images have been received.");

        var count = _balancedReferenceImages.Count;
       
        // The final balanced image must be in 8bit (byte) format to be able to feed it to the subsequent algorithm as the camera grabs images in 8bit format.
        var result = new DisposableList<CameraImageB>(count);
        for (int i = 0; i < count; i++)
        {
            var image = new ImageB(_balancedReferenceImages[i].Size, true);
            var cameraImage = new CameraImageB(_lastImageIds[i], _lastImageTimeStamps[i], image);
            // Divides the accumulator in place, so afterwards it holds the average, e.g. 800 / 4 =
            // 200.
            GridCvOperations.Divide(_balancedReferenceImages[i], BalancedImageCount); // in 16bit

            _balancedReferenceImages[i].CopyToImage(cameraImage.Image); // so it converts to 8bit
            result.Add(cameraImage);
        }

        return result;
    }

    public void Dispose()
    {
        _balancedReferenceImages.Dispose();
    }
}
