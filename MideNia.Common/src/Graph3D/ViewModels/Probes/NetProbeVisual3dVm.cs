/*
 * Shows a net probe in 3D as nodes joined by edges whose colours come from edge values over a
 * chosen scale range. The reference DTO fixes the node count, the edge index pairs and the scale
 * settings, and a reference update rebuilds the net and clears vectors. A tracked update moves the
 * nodes to scaled tracked points and passes all three candidate ranges along with the edge values.
 * It adds displacement vectors only when those are requested.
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

namespace MideNia.Common.Graph3D.ViewModels.Probes
{
  public class NetProbeVisual3dVm : NetVisual3dVmBase, IReferenceProbeVisual3dVm<ReferenceNetProbeDto>, ITrackedProbeVisual3dVm<TrackedNetProbeDto>
  {
    public NetProbeVisual3dVm(
      ReferenceNetProbeDto referenceDto,
      IReadOnlyList<Color> colorScale,
      IDisplayCoordinatesMapper coordinatesMapper,
      Color unmappedEdgeColor)
      : base(coordinatesMapper, referenceDto.Id, referenceDto.DisplayName, referenceDto.Nodes.Count, referenceDto.EdgeNodeIndices, true, Colors.Fuchsia, unmappedEdgeColor)
    {
      ColorScale = colorScale;
      SetEdgeValueDistributionParameters(referenceDto);
    }

    public void SetEdgeValueDistributionParameters(ReferenceNetProbeDto referenceDto)
    {
      var scaleRangeType = referenceDto.ScaleType.ConvertTo<ScaleRangeType>();
      var customScaleMin = referenceDto.CustomMinMapValue;
      var customScaleMax = referenceDto.CustomMaxMapValue;
      // For Strain edges the map value is not kept. Every other edge value type keeps it.
      var keepMapValue = referenceDto.EdgeValueType != ColoredSegmentValueTypeDto.Strain;
      SetEdgeValueParameters(scaleRangeType, customScaleMin, customScaleMax, keepMapValue);
    }

    public void UpdateFrom(ReferenceNetProbeDto referenceDto)
    {
      // There is no explicit null guard here, so a null DTO throws NullReferenceException when Id
      // is read.
      if (referenceDto.Id != Id)
      {
        throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{referenceDto.Id}'.");
      }

      UpdateName(referenceDto.DisplayName);
      // The net is rebuilt from the new nodes and edge indices before the scale settings are
      // reapplied and old vectors are cleared.
      Reinitialize(referenceDto.Nodes, referenceDto.EdgeNodeIndices);
      SetEdgeValueDistributionParameters(referenceDto);
      ClearVectors();
    }

    public void UpdateFrom(TrackedNetProbeDto trackedDto, int scaleFactor, MethodVectorOptionsDto vectorOptionsDto)
    {
      if (trackedDto.Id != Id)
      {
        throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{trackedDto.Id}'.");
      }

      // The unified, global and local ranges are all passed on, and the base class chooses among
      // them using the scale range type set earlier.
      var trackedPoints = ScaleHelper.GetScaledPoints(trackedDto.ReferencePoints, trackedDto.TrackedPoints, scaleFactor);
      UpdatePositions(trackedPoints, trackedDto.UnifiedRange, trackedDto.GlobalRange, trackedDto.LocalRange, trackedDto.EdgeValues);

      // Displacement vectors are computed from the scaled tracked points against the reference
      // points, so their length reflects scaleFactor; other vector types show none.
      var displayedVectors = vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Displacement
        ? trackedPoints.GetDisplacementVectors(trackedDto.ReferencePoints)
        : null;
      this.UpdateVectors(vectorOptionsDto, trackedPoints, displayedVectors);
    }
  }
}
