/*
 * Keeps a single 3D point for a probe and moves it either from reference data or from tracked data
 * scaled against its reference. Both update methods reject data whose Id differs from the probe's
 * Id, and the reference update also refreshes the display name.
 */
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using HelixHelper.Extensions;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using System;

namespace MideNia.Common.Graph3D.ViewModels.Probes
{
    /// <summary>
    /// A ViewModel to hold a single point in order to draw it in a 3D viewport.
    /// </summary>
    public class AnchorPointProbeVisual3dVm
        : PointVisual3dVmBase, IReferenceProbeVisual3dVm<ReferenceAnchorPointProbeDto>,
        ITrackedProbeVisual3dVm<TrackedAnchorPointProbeDto>
    {
        public AnchorPointProbeVisual3dVm(
            ReferenceAnchorPointProbeDto referenceDto,
            IDisplayCoordinatesMapper coordinatesMapper)
            : base(
                  coordinatesMapper,
                  referenceDto.Id,
                  referenceDto.DisplayName)
        {
        }

        /// <summary>
        /// Reference data sets the name and position directly. Null input and data for a different
        /// Id both throw instead of being ignored.
        /// </summary>
        public void UpdateFrom(ReferenceAnchorPointProbeDto? referenceDto)
        {
            if (referenceDto is null)
                throw new ArgumentNullException(nameof(referenceDto));

            if (referenceDto.Id != Id)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{referenceDto.Id}'.");

            UpdateName(referenceDto.DisplayName);
            UpdatePosition(referenceDto.Point);
        }

        public void UpdateFrom(TrackedAnchorPointProbeDto trackedDto, int scaleFactor, MethodVectorOptionsDto vectorOptionsDto)
        {
            if (trackedDto is null)
                throw new ArgumentNullException(nameof(trackedDto));

            if (trackedDto.Id != Id)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{trackedDto.Id}'.");

            // The drawn point comes from ScaleHelper combining the reference and tracked points
            // with scaleFactor, not from the tracked point alone.
            Point3D? trackedPoint = ScaleHelper.GetScaledPoint(
                trackedDto.ReferencePoint,
                trackedDto.TrackedPoint,
                scaleFactor);
            UpdatePosition(trackedPoint);
        }
    }
}
