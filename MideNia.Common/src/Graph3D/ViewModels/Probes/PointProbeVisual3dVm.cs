/*
 * Shows a point probe in 3D as a single marker that follows the reference point or a scaled
 * tracked point, with one vector chosen by the vector options. Both UpdateFrom overloads reject a
 * null DTO or one whose Id differs from this probe, and the reference update clears any vectors.
 */
using System;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Types.Calibration;

namespace MideNia.Common.Graph3D.ViewModels.Probes
{
  public class PointProbeVisual3dVm : PointVisual3dVmBase, IReferenceProbeVisual3dVm<ReferencePointProbeDto>, ITrackedProbeVisual3dVm<TrackedPointProbeDto>
  {
    public PointProbeVisual3dVm(
      ReferencePointProbeDto referenceDto,
      IDisplayCoordinatesMapper coordinatesMapper)
      : base(coordinatesMapper, referenceDto.Id, referenceDto.DisplayName)
    {
    }

    public void UpdateFrom(ReferencePointProbeDto referenceDto)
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
      UpdatePosition(referenceDto.Point);

      ClearVectors();
    }

    public void UpdateFrom(TrackedPointProbeDto trackedDto, int scaleFactor, MethodVectorOptionsDto vectorOptionsDto)
    {
      if (trackedDto == null)
      {
        throw new ArgumentNullException(nameof(trackedDto));
      }

      if (trackedDto.Id != Id)
      {
        throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{trackedDto.Id}'.");
      }

      var trackedPoint = ScaleHelper.GetScaledPoint(trackedDto.ReferencePoint, trackedDto.TrackedPoint, scaleFactor);
      UpdatePosition(trackedPoint);

      // Displacement is the scaled tracked point minus the reference point, so it includes
      // scaleFactor. Velocity and Acceleration come straight from the DTO, and any other type
      // gives null.
      var vectorAtPoint = vectorOptionsDto.DisplayedVectorType switch
      {
        DisplayedVectorTypeDto.Displacement => trackedPoint - trackedDto.ReferencePoint,
        DisplayedVectorTypeDto.Velocity => trackedDto.VelocityVector,
        DisplayedVectorTypeDto.Acceleration => trackedDto.AccelerationVector,
        _ => null,
      };
      // The single point and its vector are wrapped in one-element arrays to fit the list form
      // that UpdateVectors takes.
      this.UpdateVectors(vectorOptionsDto, new[] { trackedPoint }, new[] { vectorAtPoint });
    }
  }
}
