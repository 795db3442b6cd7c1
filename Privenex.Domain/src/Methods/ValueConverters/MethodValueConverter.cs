using System;
using System.Collections.Generic;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods.Values;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Methods.ValueConverters;

/// <summary>
/// An abstract class for converting <see cref="ComputedValue"/> to final <see cref="KeyValueResult"/>
/// to be exported to files.
///
/// <b>Has precomputed values that persist throughout all the computation processes, is immutable.
/// Thread safe. Must be disposed at the end, as it uses locks.</b>
/// </summary>
public abstract class MethodValueConverter : IValueConverter
{
    /// <summary>
    /// Only one mapper is built, lazily and for the method's dimensionality. The other property
    /// returns null, so read Calibration2D only for 2D methods and Calibration3D only for 3D
    /// methods.
    /// </summary>
    public JoinedMonoMapper Calibration2D => _calibration2D.Value;
    public IReadOnlyList<MonoCalibration>? MonoCalibrations { get; }
    public JoinedStereoMapper Calibration3D => _calibration3D.Value;

    // ReSharper disable once InconsistentNaming
    public string LengthUnitName { get; }

    /// <summary>
    /// Pixel size of y pixel direction (x compared to y for aspect ratio) from the first camera, <see cref="Calibration"/>.
    /// </summary>
    public double PixelSize { get; }

    public double Fps { get; protected set; }
    public int ThreadCount { get; }
    public UVector3D TowardsCameraDirection { get; }
    public double WidthCorrectionFactor { get; }
    private readonly Lazy<JoinedMonoMapper> _calibration2D;
    private readonly Lazy<JoinedStereoMapper> _calibration3D;
    private readonly double _minAveragePixelSizeAcrossCamerasOrPairs;

    protected MethodValueConverter(Method method)
    {
        if (method == null) { throw new ArgumentNullException(nameof(method)); }

        // Lazy creation defers the work of building the mapper until first use.
        _calibration2D = new Lazy<JoinedMonoMapper>(() =>
        {
            if (method.Is3D)
            {
                return null!;
            }

            return method.CreateJoinedMapper2D();
        });

        _calibration3D = new Lazy<JoinedStereoMapper>(() =>
        {
            if (!method.Is3D)
            {
                return null!;
            }

            return method.CreateJoinedMapper3D();
        });

        if (method.MethodConfig.Calibration is ICalibration2D calibration2D)
        {
            MonoCalibrations = calibration2D.MonoCalibrations;
        }

        // Computation options and calibration must be loaded before the converter is constructed;
        // otherwise it throws InvalidOperationException.
        ThreadCount = (method.MethodConfig.ComputationOptions ??
                       throw new InvalidOperationException(
                           "Computation options have not been loaded to the method.")
                      ).ThreadCountToUse;

        var calibration = method.MethodConfig.Calibration ??
                          throw new InvalidOperationException("Calibration has not been loaded to the method.");
        TowardsCameraDirection = calibration.TowardsCameraDirection;

        LengthUnitName = calibration.GetLengthUnitName();
        PixelSize = calibration.GetAveragePixelSize();
        // The smallest pixel size across cameras or pairs is cached, so length-to-pixel
        // conversions use the finest resolution.
        _minAveragePixelSizeAcrossCamerasOrPairs = GetMinAveragePixelSizeAcrossCamerasOrPairs(calibration);

        WidthCorrectionFactor = GetWidthCorrectionFactor(method, calibration);
    }

    public double ConvertToVelocity(double pxsPerFrame)
    {
        return ConvertVelocityPxToPhysical(pxsPerFrame, fps: Fps, pixelSize: PixelSize);
    }

    /// <summary>
    /// This is the inverse of ConvertVelocityPxToPhysical. For example, 50 mm/s at 25 fps and 0.1
    /// mm/px gives 50 / 0.1 / 25 = 20 px/frame.
    /// </summary>
    internal static double ConvertVelocityPhysicalToPx(double velocityPhysical, double fps, double pixelSize)
    {
        return velocityPhysical / pixelSize / fps;
    }

    /// <summary>
    /// For example, 2 px/frame at 25 fps and 0.1 mm/px gives 5 mm/s.
    /// </summary>
    internal static double ConvertVelocityPxToPhysical(double pxsPerFrame, double fps, double pixelSize)
    {
        return pxsPerFrame * fps * pixelSize;
    }

    /// <summary>
    /// The width correction applies only to round specimens. For 3D it applies only with planar
    /// correspondence finding; all other cases get a factor of 1.
    /// </summary>
    private static double GetWidthCorrectionFactor(Method method, ICalibration calibration)
    {
        if (method.MethodConfig.PlaneOffsetType != PlaneOffsetType.RoundSpecimenDiameter)
        {
            return 1.0;
        }

        if (method.MethodConfig is MethodConfig3D { CorrespondenceFindingMode: not CorrespondenceFindingMode.Planar })
        {
            return 1.0; // width correction is not supported for non-planar correspondence finding
        }

        return GetWidthCorrectionFactor(method.MethodConfig.DistanceToMeasuringPlane, calibration);
    }

    /// <summary>
    /// Tested with 2020-03-19:
    /// View distance-to-specimen before measurement starts (a,b)
    /// Measure view distance after precise focus (c)
    /// => Constant per specimen in visual sense, but the definition of diameter is just a phi angle.
    /// </summary>
    /// <see cref="sampleRadius"/> in mm, <see cref="calibration"/> in mm,
    /// result &lt;= 1
    public static double GetWidthCorrectionFactor(decimal sampleRadius, ICalibration calibration)
    {
        // The factor is 1 − r / d, which is at most 1. For example, r = 10 and d = 200 give 0.95.
        // When r ≥ d, the factor is clamped to 1.
        var workingDistance = calibration.GetWorkingDistance();

        if ((double)sampleRadius >= workingDistance)
        {
            return 1.0;
        }

        return 1 - (double)sampleRadius / workingDistance;
    }

    public int ConvertLengthPhysicalToPx(double lengthPhysical)
    {
        return ConvertLengthPhysicalToPxInternal(lengthPhysical, _minAveragePixelSizeAcrossCamerasOrPairs);
    }

    public static int ConvertLengthPhysicalToPx(ICalibration calibration, double lengthPhysical)
    {
        var minAveragePixelSizeAcrossCamerasOrPairs = GetMinAveragePixelSizeAcrossCamerasOrPairs(calibration);
        return ConvertLengthPhysicalToPxInternal(lengthPhysical, minAveragePixelSizeAcrossCamerasOrPairs);
    }

    /// <summary>
    /// Dividing by the smallest pixel size gives the largest pixel count. For example, 5 mm at 0.1
    /// mm/px gives 50 px. A result beyond the int range is turned into an ArgumentException.
    /// </summary>
    private static int ConvertLengthPhysicalToPxInternal(double lengthPhysical, double minAveragePixelSize)
    {
        try
        {
            return checked((int)Math.Round(lengthPhysical / minAveragePixelSize));
        }
        catch (OverflowException)
        {
            throw new ArgumentException($"The combination of physical length ({lengthPhysical}) and " +
                                        "current pixel size results in a value that exceeds the maximum allowed pixel coordinate. " +
                                        "Please check the physical dimensions or units.", nameof(lengthPhysical));
        }
    }

    /// <summary>
    /// Gets the minimum pixel size based on the average pixel size of each camera or camera pair.
    /// </summary>
    /// <param name="calibration">Calibration to get the pixel sizes from.</param>
    private static double GetMinAveragePixelSizeAcrossCamerasOrPairs(ICalibration calibration)
    {
        int cameraOrPairCount = calibration.CameraOrPairCount;
        // Zero cameras or pairs throws, so the loop always starts from the first camera's size.
        if (cameraOrPairCount == 0)
        {
            throw new InvalidOperationException("Calibration must contain at least one camera or camera pair.");
        }

        double minAveragePixelSize = calibration.GetAveragePixelSize();
        for (int i = 1; i < cameraOrPairCount; i++)
        {
            double averagePixelSize = calibration.GetAveragePixelSize(i);
            if (averagePixelSize < minAveragePixelSize)
            {
                minAveragePixelSize = averagePixelSize;
            }
        }

        return minAveragePixelSize;
    }
}
