using System;
using System.IO;
using CameraLibrary.Common.ImageSource.RandomAccess;

namespace Privenex.Domain.Methods.ValueConverters;

/// <summary>
/// Class for converting <see cref="ComputedValue"/> to final <see cref="KeyValueResult"/>
/// to be exported to files.
///
/// Mimic functionality present in <see cref="LiveMeasuringState"/> to not depend on that in methods.
/// Has precomputed values that persist throughout all the computation processes, is immutable.
/// </summary>
internal class OfflineMethodValueConverter : MethodValueConverter
{
    /// <summary>
    /// The image accessor is needed before Fps can be measured, so construction fails without it.
    /// </summary>
    public OfflineMethodValueConverter(OfflineMethod offlineMethod) : base(offlineMethod)
    {
        if (offlineMethod.ImagesAccessor == null)
        {
            throw new InvalidOperationException($"{nameof(OfflineMethod.ImagesAccessor)} must be initialized.");
        }

        // we don't know the fps of the recording otherwise
        Fps = ComputeFpsForRecord(offlineMethod.ImagesAccessor) ?? 1.0;
    }

    /// <summary>
    /// The FPS is estimated from the first and last timestamps. For example, 101 frames spanning 4
    /// s give 100 / 4 = 25 fps. A single frame or none gives null.
    /// </summary>
    internal static double? ComputeFpsForRecord(IRecordedImagesAccessor accessor)
    {
        if (accessor == null) { throw new ArgumentNullException(nameof(accessor)); }

        int framesCount = accessor.FramesCount;

        // the ternary check in constructor of this class handles this indirectly as well
        if (framesCount <= 1)
        {
            return null;
        }

        var firstInfo = accessor.GetImageInfo(0);
        var lastInfo = accessor.GetImageInfo(framesCount - 1);

        double intervalSec = lastInfo.TimeStampSec - firstInfo.TimeStampSec;

        // A zero or negative span would produce an infinite or negative FPS, so the recording is
        // rejected instead.
        if (intervalSec <= 0)
        {
            throw new InvalidDataException(
                $"Incorrectly recorded image timestamps. First time of '{firstInfo.TimeStampSec}' " +
                $"is on or after last time of '{lastInfo.TimeStampSec}'.");
        }

        return (framesCount - 1) / intervalSec;
    }
}
