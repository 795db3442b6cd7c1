/*
 * Shows an extreme line probe in 3D as a direction line split into evenly spaced inner segments
 * that are coloured by segment values. The reference DTO sets the name, direction line, L0 segment
 * count and value scale, and the layout service places the inner points along the line. Tracked
 * DTOs move and recolour those segments from scaled tracked points and mark a window of L0
 * segments. _l0SegmentCount is shared by both paths. It must be stored before
 * ReinitializeInnerSegments runs, because that method divides L0 by it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Types.Calibration;
using Utils.Common.Extensions;
using WpfCanvas.Overlays.Markers.ViewModels.Extensions;
using WpfCanvas.ProbeServices;
using DefaultServices = WpfCanvas.ProbeServices.DefaultServices;

namespace MideNia.Common.Graph3D.ViewModels.Probes
{
  public class ExtremeLineProbeVisual3dVm : SegmentedLineVisual3DVmBase, IReferenceProbeVisual3dVm<ReferenceExtremeLineProbeDto>, ITrackedProbeVisual3dVm<TrackedExtremeLineProbeDto>
  {
    private readonly IExtremeLineLayoutService _layoutService;
    /// <summary>
    /// Number of segments that make up L0; sets the spacing of the inner points and the width of
    /// the marked window on tracked data.
    /// </summary>
    private int _l0SegmentCount;

    public ExtremeLineProbeVisual3dVm(
      ReferenceExtremeLineProbeDto referenceDto,
      IReadOnlyList<Color> colorScale,
      IDisplayCoordinatesMapper coordinatesMapper,
      IExtremeLineLayoutService layoutService)
      : base(coordinatesMapper, referenceDto.Id, referenceDto.DisplayName, 0, Colors.Yellow)
    {
      _layoutService = layoutService;

      _l0SegmentCount = referenceDto.L0SegmentCount;

      // The first colour is given to the original L0 segment and the second to the other L0
      // segments.
      var config = new ExtremeLineColorConfig();
      SetSegmentColors(config.OriginalL0SegmentColor, config.OtherL0SegmentsColor);

      SetColorScale(colorScale);
      SetSegmentValueDistributionParameters(referenceDto);
      ReinitializeInnerSegments(referenceDto);
    }

    public void SetSegmentValueDistributionParameters(ReferenceExtremeLineProbeDto referenceDto)
    {
      SetSegmentValueParameters(
        referenceDto.ScaleType.ConvertTo<ScaleRangeType>(),
        referenceDto.CustomMinMapValue,
        referenceDto.CustomMaxMapValue,
        referenceDto.ShowStrainDistribution);
    }

    public void UpdateFrom(ReferenceExtremeLineProbeDto referenceDto)
    {
      if (referenceDto == null)
      {
        throw new ArgumentNullException(nameof(referenceDto));
      }

      if (referenceDto.Id != Id)
      {
        throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{referenceDto.Id}'.");
      }

      UpdateName(referenceDto.DisplayName);
      UpdatePositions(referenceDto.DirectionLine);

      // Stored before ReinitializeInnerSegments so the new layout uses the new count.
      _l0SegmentCount = referenceDto.L0SegmentCount;
      SetSegmentValueDistributionParameters(referenceDto);
      ReinitializeInnerSegments(referenceDto);
    }

    public void UpdateFrom(TrackedExtremeLineProbeDto trackedDto, int scaleFactor, MethodVectorOptionsDto vectorOptionsDto)
    {
      if (trackedDto == null)
      {
        throw new ArgumentNullException(nameof(trackedDto));
      }

      if (trackedDto.Id != Id)
      {
        throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{trackedDto.Id}'.");
      }

      UpdatePositions(null);
      var trackedLine = ScaleHelper.GetScaledPoints(trackedDto.ReferencePoints, trackedDto.TrackedPoints, scaleFactor);
      // The marked window starts at MaxL0PointStartIndex and its end index is that start plus
      // _l0SegmentCount, so a start of 7 with 4 segments ends at 11.
      UpdateInnerSegments(trackedLine, trackedDto.UnifiedRange, trackedDto.GlobalRange, trackedDto.LocalRange, trackedDto.MaxL0PointStartIndex, trackedDto.MaxL0PointStartIndex + _l0SegmentCount, trackedDto.SegmentValues);
    }

    private void ReinitializeInnerSegments(ReferenceExtremeLineProbeDto referenceDto)
    {
      // If L0 or the direction line fails the length check, no inner segments are created.
      if (!DefaultServices.GeometricConstraints.IsLengthSufficient(referenceDto.L0) ||
          !DefaultServices.GeometricConstraints.IsLengthSufficient(referenceDto.DirectionLine))
      {
        ReinitializeInnerSegments(0);
        return;
      }

      var desiredPtDistance = (double)referenceDto.L0 / _l0SegmentCount;
      var desiredPtCount = (int)(referenceDto.DirectionLine.Length / desiredPtDistance) + 1;
      var ptGroup = _layoutService.DistributePointsUniformly(referenceDto.DirectionLine, desiredPtCount, desiredPtDistance);
      ReinitializeInnerSegments(ptGroup);
    }
  }
}
