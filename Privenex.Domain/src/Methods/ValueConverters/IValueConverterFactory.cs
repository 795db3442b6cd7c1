/*
 * Declares contracts for turning pixel-based measurements into physical values and for building
 * display coordinate mappers from a method and its camera images. IValueConverter exposes the unit
 * name, pixel size, frame rate and thread count, together with the joined 2D and 3D mappers and
 * the per-camera mono calibrations.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Computation;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Utils.Common;

namespace Privenex.Domain.Methods.ValueConverters
{
  public interface IFixedDisplayCoordinatesMapperFactory
  {
    IDisplayCoordinatesMapper Create(Method method, RetainableList<CameraImageB> images);
  }

  public interface IValueConverter
  {
    string LengthUnitName { get; }
    double PixelSize { get; }
    double Fps { get; }
    int ThreadCount { get; }

    /// <summary>
    /// The return type is int, so a physical length always comes back as a whole number of pixels.
    /// </summary>
    int ConvertLengthPhysicalToPx(double lengthPhysical);
    double ConvertToVelocity(double pxsPerFrame);

    UVector3D TowardsCameraDirection { get; }
    double WidthCorrectionFactor { get; }

    JoinedMonoMapper Calibration2D { get; }
    IReadOnlyList<MonoCalibration> MonoCalibrations { get; }
    JoinedStereoMapper Calibration3D { get; }
  }
}
