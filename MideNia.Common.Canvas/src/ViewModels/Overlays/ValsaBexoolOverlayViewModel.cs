/*
 * Manages the ladder-marker probes of type ValsaBexool on the canvas overlay. The licence gates
 * adding, new probes start as an empty ladder at the click point, and stored reference DTOs are
 * mapped onto view models. Both the reference DTO factory and the point computation options
 * receive false for the 3D flag, whatever the coordinates mapper reports. EstimationService must
 * be assigned before any probe is built.
 */
using System;
using System.Linq;
using MideNia.Common.Canvas.ViewModels.Overlays.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using MideNia.Common.Options;
using GalriNor.Types.Calibration;
using Sentinel.Licensing;
using Utils.Logger;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Overlays
{
    public class ValsaBexoolOverlayViewModel : ProbesOverlayViewModel<ILadderMarkerViewModel, ValsaBexoolProbeViewModel, ReferenceValsaBexoolProbeDto, TrackedValsaBexoolProbeDto>
    {
        public ValsaBexoolOverlayViewModel(IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
        {
        }

        public override ProbeTypeDto Type => ProbeTypeDto.ValsaBexool;

        private IValsaBexoolEstimationService? _estimationService;
        /// <summary>
        /// Must be set before a probe is built, because CreateProbeViewModelFromDto throws while it
        /// is null. The equality guard limits PropertyChanged to real changes.
        /// </summary>
        public IValsaBexoolEstimationService? EstimationService
        {
            get { return _estimationService; }
            set
            {
                if (Equals(_estimationService, value)) return;
                _estimationService = value;
                OnPropertyChanged();
            }
        }

        protected override bool LicenseAllowsProbeAdd()
        {
            // A null licence manager is a setup error, not a denied feature.
            if (LicenseManager == null) throw new InvalidOperationException();
            return LicenseManager.IsFeatureAvailable(Feature.ValsaBexool);
        }

        protected override ValsaBexoolProbeViewModel CreateNewProbeViewModel(CameraPointPx position)
        {
            // Passes false where the other overlays pass CoordinatesMapper.Is3D, so no mapper
            // check is needed here. A missing mapper still throws inside
            // CreateProbeViewModelFromDto.
            var refProbeDto = ReferenceProbeFactory.Create<ReferenceValsaBexoolProbeDto>(false);
            var probeViewModel = CreateProbeViewModelFromDto(refProbeDto);
            // Instead of start and end points, the probe gets an empty ladder anchored at the
            // click position.
            probeViewModel.CreateEmptyLadder(position);
            probeViewModel.AreAutomaticChangesAndNotificationsEnabled = true;
            return probeViewModel;
        }

        protected override ValsaBexoolProbeViewModel CreateProbeViewModelFromDto(ReferenceValsaBexoolProbeDto refDto)
        {
            // The DTO's control point count goes to the constructor, so four stored control points
            // give a count of four. Width, length, gamma angle, the optimise flag and the primary
            // point index are copied as stored.
            var probeViewModel = new ValsaBexoolProbeViewModel(refDto.Id,
                                                              CoordinatesMapper ?? throw new InvalidOperationException(),
                                                              ProbeInfoProvider ?? throw new InvalidOperationException(),
                                                              EstimationService  ?? throw new InvalidOperationException(),
                                                              LicenseManager  ?? throw new InvalidOperationException(),
                                                              PointComputationOptions.CreateFromDto(refDto.ComputationOptions, false,
                                                                                                    ProbeTypeDto.ValsaBexool),
                                                              refDto.ControlPoints.Count)
                                                      {
                                                          Alias = refDto.Alias,
                                                          Width = refDto.Width,
                                                          Length = refDto.Length,
                                                          GammaAngleDeg = refDto.GammaAngleDeg,
                                                          TryOptimize = refDto.TryOptimize,
                                                          PrimaryPointIndex = refDto.PrimaryPointIndex
                                                      };
            // Computed value types are applied last, after the DTO's other settings.
            TrySetProbeComputedValueTypes(refDto, probeViewModel);
            return probeViewModel;
        }
    }
}
