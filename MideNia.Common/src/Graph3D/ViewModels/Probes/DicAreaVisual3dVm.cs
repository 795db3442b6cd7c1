/*
 * Drives a 3D view of a DIC area probe: a triangle mesh coloured by map values, with optional
 * contours, wireframe edges and vectors. The constructor and UpdateFrom(ReferenceDicAreaProbeDto)
 * size the mesh, contours and edges from the reference DTO. UpdateFrom(TrackedDicAreaProbeDto)
 * moves the mesh to scaled tracked points and colours it by map values within the chosen scale
 * range. The continuous brush in _gradientBrush is shared state, so SetColorScale must run before
 * any ReinitializeContours call, and the constructor keeps that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Settings.Dtos;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using HelixToolkit.Wpf;
using GalriNor.Types.Calibration;
using Point3D = GalriNor.Types.Geometry.Point3D;
using Size2I = GalriNor.Types.Geometry.Size2I;
using Utils.Common.Extensions;

namespace MideNia.Common.Graph3D.ViewModels.Probes
{
  public class DicAreaVisual3dVm : AreaVisual3dVmBase, IReferenceProbeVisual3dVm<ReferenceDicAreaProbeDto>, ITrackedProbeVisual3dVm<TrackedDicAreaProbeDto>
  {
    /// <summary>
    /// Continuous gradient built from the colour list; contours always use it, even when the mesh
    /// uses the stepped brush.
    /// </summary>
    private LinearGradientBrush _gradientBrush;
    /// <summary>
    /// Copied from the reference DTO; decides whether displacement vectors are shown for tracked
    /// data.
    /// </summary>
    private bool _usesCustomPoints;

    public DicAreaVisual3dVm(
      ReferenceDicAreaProbeDto referenceDto,
      IReadOnlyList<Color> colorScale,
      IDisplayCoordinatesMapper coordinatesMapper,
      IReadOnlyList<Size2I> imageSizes,
      DicAreaVisual3dDisplayMode displayMode)
      : base(coordinatesMapper, imageSizes, referenceDto.Id, null, referenceDto.MeshPoints.Count, referenceDto.Triangles,
        referenceDto.ShowWireframe, true)
    {
      SetColorScale(referenceDto, colorScale);
      SetScaleRangeParameters(referenceDto);
      SetDisplayMode(displayMode);

      // Contours appear only for a discrete scale with contours switched on, one more than the
      // step count, so 8 steps give 9 contours; otherwise there are none.
      ReinitializeContours(referenceDto != null && referenceDto.ShowContours && referenceDto.ColorScaleType == DicAreaColorScaleTypeDto.Discrete
        ? referenceDto.DiscreteColorScaleSteps + 1
        : 0);

      _usesCustomPoints = referenceDto.UsesCustomPoints;
    }

    public void SetScaleRangeParameters(ReferenceDicAreaProbeDto referenceDto)
    {
      SetScaleRangeParameters(
        referenceDto.MapScaleRangeType.ConvertTo<ScaleRangeType>(),
        referenceDto.CustomMinMapValue,
        referenceDto.CustomMaxMapValue);
    }

    public void SetColorScale(ReferenceDicAreaProbeDto referenceDto, IReadOnlyList<Color> colorScale)
    {
      _gradientBrush = BrushHelper.CreateGradientBrush(colorScale.ToList(), false);

      // For a Discrete scale type the continuous brush is cut into DiscreteColorScaleSteps bands;
      // otherwise the same brush object is used as is.
      var brush = referenceDto.ColorScaleType == DicAreaColorScaleTypeDto.Discrete
        ? BrushHelper.CreateSteppedGradientBrush(_gradientBrush, referenceDto.DiscreteColorScaleSteps)
        : _gradientBrush;
      // Freezing makes the brush read-only, so it cannot change after it is handed to the base
      // class.
      brush.Freeze();

      SetColorScale(brush);
    }

    public void SetDisplayMode(DicAreaVisual3dDisplayMode displayMode)
    {
      // Default sets both flags, ImageOnly only the first and ColorMapOnly only the second; any
      // other value clears both.
      SetDisplayMode(displayMode == DicAreaVisual3dDisplayMode.Default || displayMode == DicAreaVisual3dDisplayMode.ImageOnly,
        displayMode == DicAreaVisual3dDisplayMode.Default || displayMode == DicAreaVisual3dDisplayMode.ColorMapOnly);
    }

    public void ReinitializeContours(int contourCount)
    {
      if (_gradientBrush == null)
      {
        throw new InvalidOperationException("SetColorScale() must be called first!");
      }

      ReinitializeContours(contourCount, _gradientBrush);
    }

    public void UpdateFrom(ReferenceDicAreaProbeDto referenceDto)
    {
      if (referenceDto == null)
      {
        throw new ArgumentNullException(nameof(referenceDto));
      }
      if (referenceDto.Id != Id)
      {
        throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{referenceDto.Id}'.");
      }

      _usesCustomPoints = referenceDto.UsesCustomPoints;

      // Mesh, contours and edges are resized from the new DTO before any positions are written.
      ReinitializeMesh(referenceDto.MeshPoints.Count, referenceDto.Triangles);

      ReinitializeContours(referenceDto != null && referenceDto.ShowContours && referenceDto.ColorScaleType == DicAreaColorScaleTypeDto.Discrete
        ? referenceDto.DiscreteColorScaleSteps + 1
        : 0);

      // The wireframe edge count is Triangles.Count * 3 / 2 in integer arithmetic, so 100
      // triangles give 150 and 3 triangles give 4; it is 0 when the wireframe is off.
      ReinitializeEdges(referenceDto.ShowWireframe
        ? referenceDto.Triangles.Count * 3 / 2
        : 0);

      // The reference points serve as both the tracked and the display positions.
      var meshPoints = referenceDto.MeshPoints
        .Select(pt => (Point3D?)pt)
        .ToArray();

      // Every mesh point gets CustomMinMapValue, so the reference mesh is drawn with one value,
      // the low end of the custom range.
      var values = Enumerable
        .Repeat((double?)referenceDto.CustomMinMapValue, referenceDto.MeshPoints.Count)
        .ToArray();

      UpdatePositions(meshPoints, meshPoints, values, referenceDto.CustomMinMapValue, referenceDto.CustomMaxMapValue);
    }

    public void UpdateFrom(TrackedDicAreaProbeDto trackedDto, int scaleFactor, MethodVectorOptionsDto vectorOptionsDto)
    {
      if (trackedDto == null)
      {
        throw new ArgumentNullException(nameof(trackedDto));
      }
      if (trackedDto.Id != Id)
      {
        throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{trackedDto.Id}'.");
      }

      // Picks the local, global or unified range according to the scale range type set by
      // SetScaleRangeParameters.
      var (scaleMin, scaleMax) = GetScaleRange(trackedDto.LocalRange, trackedDto.GlobalRange, trackedDto.UnifiedRange);

      var trackedPoints = ScaleHelper.GetScaledPoints(trackedDto.ReferencePoints, trackedDto.TrackedPoints, scaleFactor);
      UpdatePositions(trackedPoints, trackedDto.DisplayPoints, trackedDto.MapValues, scaleMin, scaleMax);

      // Displacement uses MapVectors only when the probe uses custom points. Strain always uses
      // MapVectors, and any other vector type passes null.
      var displayVectors = vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Displacement
        ? _usesCustomPoints
          ? trackedDto.MapVectors
          : null
        : vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Strain
          ? trackedDto.MapVectors
          : null;

      this.UpdateVectors(vectorOptionsDto, trackedPoints, displayVectors);
    }
  }
}
