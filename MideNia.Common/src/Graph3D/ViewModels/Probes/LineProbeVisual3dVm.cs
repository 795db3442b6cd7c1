/*
 * Shows a line probe in 3D as a two-point line that follows either the reference line or a scaled
 * tracked line, with optional displacement vectors at both ends. Both UpdateFrom overloads reject
 * a null DTO or one whose Id differs from this probe.
 */
using System;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry.Lines;

namespace MideNia.Common.Graph3D.ViewModels.Probes
{
  public class LineProbeVisual3dVm : LineVisual3dVmBase, IReferenceProbeVisual3dVm<ReferenceLineProbeDto>, ITrackedProbeVisual3dVm<TrackedLineProbeDto>
  {
    public LineProbeVisual3dVm(
      ReferenceLineProbeDto referenceDto,
      IDisplayCoordinatesMapper coordinatesMapper)
      : base(coordinatesMapper, referenceDto.Id, referenceDto.DisplayName, 2)
    {
    }

    public void UpdateFrom(ReferenceLineProbeDto referenceDto)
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
      UpdatePositions(referenceDto.Line);
      // Vectors left over from an earlier tracked update are removed when the reference state is
      // shown.
      ClearVectors();
    }

    public void UpdateFrom(TrackedLineProbeDto trackedDto, int scaleFactor, MethodVectorOptionsDto vectorOptionsDto)
    {
      if (trackedDto == null)
      {
        throw new ArgumentNullException(nameof(trackedDto));
      }

      if (trackedDto.Id != Id)
      {
        throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{trackedDto.Id}'.");
      }

      // trackedLine may be null, hence the null-conditional reads below, which then put null
      // endpoints into the arrays.
      var trackedLine = ScaleHelper.GetScaledLine(trackedDto.ReferenceLine, trackedDto.TrackedLine, scaleFactor);
      UpdatePositions(trackedLine);

      var trackedPoints = new[] { trackedLine?.Pt0, trackedLine?.Pt1 };
      var referenceLine = new[] { trackedDto.ReferenceLine?.Pt0, trackedDto.ReferenceLine?.Pt1 };
      // Displacement vectors pair the endpoints of the scaled tracked line with those of the
      // reference line, so their length reflects scaleFactor; any other vector type shows none.
      var lineVectors = vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Displacement
        ? trackedPoints.GetDisplacementVectors(referenceLine)
        : null;
      this.UpdateVectors(vectorOptionsDto, trackedPoints, lineVectors);
    }
  }
}
