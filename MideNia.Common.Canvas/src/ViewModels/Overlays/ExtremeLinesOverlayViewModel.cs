/*
 * Manages extreme-line probes on the canvas overlay. The licence decides whether a probe may be
 * added. CreateNewProbeViewModel builds a view model from a new reference DTO and places both end
 * points at the click, and CreateProbeViewModelFromDto maps a stored reference DTO onto a view
 * model. Beyond a plain line it carries the L0 segment count, tensile tracker options, a
 * stop-when-lost flag and an optional averaging threshold. All services read while building a
 * probe, including ValueConverterService, must be set beforehand or InvalidOperationException is
 * thrown.
 */
using System;
using MideNia.Common.Canvas.ViewModels.Overlays.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using MideNia.Common.Options;
using GalriNor.Types.Calibration;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.MessageBox;
using WpfCanvas.Overlays.Markers.ViewModels;
using MediatR;
using WpfCanvas.ProbeServices;
using Privenex.Infrastructure;

namespace MideNia.Common.Canvas.ViewModels.Overlays
{
    public class ExtremeLinesOverlayViewModel : ProbesOverlayViewModel<IExtremeLineViewModel, ExtremeLineProbeViewModel, ReferenceExtremeLineProbeDto, TrackedExtremeLineProbeDto>
    {
        private readonly IMediator _mediator;
        private readonly IExtremeLineLayoutService _layoutService;
        
        public ExtremeLinesOverlayViewModel(IMediator mediator, IExtremeLineLayoutService layoutService, IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
        {
            // Rejecting null here lets both injected services go to every probe built below
            // without further checks.
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
        }

        public override ProbeTypeDto Type => ProbeTypeDto.ExtremeLine;

        /// <summary>
        /// Must be assigned before any probe is built, because CreateProbeViewModelFromDto throws
        /// while it is null. The equality guard keeps PropertyChanged to real changes.
        /// </summary>
        private IMethodValueConverterService? _valueConverterService;
        public IMethodValueConverterService? ValueConverterService
        {
            get { return _valueConverterService; }
            set
            {
                if (Equals(_valueConverterService, value)) return;
                _valueConverterService = value;
                OnPropertyChanged();
            }
        }

        private int _decimalPlaces;
        /// <summary>
        /// Shared decimal places for custom min/max values. A change is written to every existing
        /// probe, and new probes get the current value in their initializer.
        /// </summary>
        public int DecimalPlaces
        {
            get { return _decimalPlaces; }
            set
            {
                // An unchanged value skips the notification and the loop over all probes.
                if (_decimalPlaces == value) 
                {
                    return;
                }

                _decimalPlaces = value;
                OnPropertyChanged();

                var probes = GetProbes();
                foreach (var probe in probes)
                {
                    probe.CustomMinMaxDecimalPlaces = value;
                }
            }
        }

        protected override bool LicenseAllowsProbeAdd()
        {
            // A null licence manager is a setup error, not a denied feature.
            if (LicenseManager == null) throw new InvalidOperationException();
            return LicenseManager.IsFeatureAvailable(Feature.ExtremeLine);
        }

        protected override ExtremeLineProbeViewModel CreateNewProbeViewModel(CameraPointPx position)
        {
            if (CoordinatesMapper == null)
            {
                throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");
            }

            // The DTO is created in 3D or 2D form from the mapper, then mapped the same way as a
            // stored probe.
            var refProbeDto = ReferenceProbeFactory.Create<ReferenceExtremeLineProbeDto>(CoordinatesMapper.Is3D);
            var probeViewModel = CreateProbeViewModelFromDto(refProbeDto);
            // Both ends start at the click point, so the new line has zero length at first.
            probeViewModel.StartPoint = position;
            probeViewModel.EndPoint = position;
            // Switched on only after the initial points are set.
            probeViewModel.AreAutomaticChangesAndNotificationsEnabled = true;
            return probeViewModel;
        }

        protected override ExtremeLineProbeViewModel CreateProbeViewModelFromDto(ReferenceExtremeLineProbeDto refDto)
        {
            // Arguments are evaluated left to right, so CoordinatesMapper is checked before it is
            // dereferenced for Is3D. Here the licence manager is also checked inline, with the
            // other services.
            var probeViewModel = new ExtremeLineProbeViewModel(refDto.Id,
                                                               refDto.L0, refDto.L0SegmentCount, DialogService ?? throw new InvalidOperationException(),
                                                              _mediator, CoordinatesMapper ?? throw new InvalidOperationException(), LicenseManager ?? throw new InvalidOperationException(), ProbeInfoProvider ?? throw new InvalidOperationException(), ShapeDetector ?? throw new InvalidOperationException(),
                                                              _layoutService, ValueConverterService ?? throw new InvalidOperationException(), IsApiDeviceRunning, PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, ProbeTypeDto.ExtremeLine),
                                                              CirclePairDetectionOptions.CreateFromDto(CirclePairDetectionOptionsDto ?? throw new InvalidOperationException()), SpecimenAiDetectionOptions.CreateFromDto(SpecimenAiDetectionOptionsDto ?? throw new InvalidOperationException()))
                                                {
                                                        Alias = refDto.Alias,
                                                        StopWhenLost = refDto.StopTrackingWhenLost,
                                                        ComputeAllPoints = refDto.ComputeAllPoints,
                                                        ShowColoredSegments = refDto.ShowStrainDistribution,
                                                        ScaleType = refDto.ScaleType,
                                                        CustomMinMaxDecimalPlaces = DecimalPlaces,
                                                        CustomMinValue = refDto.CustomMinMapValue,
                                                        CustomMaxValue = refDto.CustomMaxMapValue,
                                                        ApiTotalLengthOffset = refDto.ApiTotalLengthOffset,
            };
            // A DTO without tensile tracker options is rejected with InvalidOperationException
            // instead of being left at defaults.
            probeViewModel.TensileTrackerOptions.UpdateFromDto(refDto.TensileTrackerOptions ?? throw new InvalidOperationException());
            // Detection options are updated in place on the view model's existing object.
            probeViewModel.ProbeDetectionOptions.UpdateFromDto(refDto.ProbeDetectionOptions);
            // The nullable threshold becomes two properties. A value of 0.5 sets the flag true and
            // the percent to 0.5, while no value clears the flag and leaves the percent untouched.
            if (refDto.AverageUntilAbsStrainPercentReached.HasValue)
            {
                probeViewModel.AverageUntilAbsStrainThresholdPercent = true;
                probeViewModel.AbsStrainThresholdPercent = refDto.AverageUntilAbsStrainPercentReached.Value;
            }
            else
            {
                probeViewModel.AverageUntilAbsStrainThresholdPercent = false;
            }
            // Computed value types are applied last, once every other setting is in place.
            TrySetProbeComputedValueTypes(refDto, probeViewModel);
            return probeViewModel;
        }
    }
}
