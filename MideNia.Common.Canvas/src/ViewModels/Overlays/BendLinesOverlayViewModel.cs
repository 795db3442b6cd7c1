/*
 * Manages the bend-line probes on the canvas overlay. The licence decides whether a probe may be
 * added. A new probe is built from a freshly created reference DTO and placed at the clicked
 * camera point, while a stored probe is built from its saved reference DTO, and both paths share
 * CreateProbeViewModelFromDto. The decimal places for custom min/max values are kept the same on
 * every probe. The base-class services, the detection option DTOs and ValueConverterService must
 * be assigned before any probe is built, because each missing one raises
 * InvalidOperationException.
 */
using System;
using System.Linq;
using MediatR;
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
using WpfCanvas.ProbeServices;
using Privenex.Infrastructure;

namespace MideNia.Common.Canvas.ViewModels.Overlays
{
    public class BendLinesOverlayViewModel : ProbesOverlayViewModel<IBendLineMarkerViewModel, BendLineProbeViewModel, ReferenceBendLineProbeDto, TrackedBendLineProbeDto>
    {
        private readonly IMediator _mediator;
        private readonly IBendLineLayoutService _layoutService;

        public BendLinesOverlayViewModel(IMediator mediator, IBendLineLayoutService layoutService, IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
        {
            // Rejecting null here lets both injected services go to every new probe without
            // further checks. The reference probe factory goes to the base class.
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
        }

        public override ProbeTypeDto Type => ProbeTypeDto.BendLine;

        /// <summary>
        /// Must be set before any probe is built, because CreateProbeViewModelFromDto throws
        /// InvalidOperationException while it is null. The equality guard raises PropertyChanged
        /// only on a real change.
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
        /// Decimal places for the probes' custom min/max values. New probes read it in
        /// CreateProbeViewModelFromDto, and a change is pushed to every probe already present, so
        /// all probes share one value.
        /// </summary>
        public int DecimalPlaces
        {
            get { return _decimalPlaces; }
            set
            {
                // Returning early on an unchanged value skips both the notification and the loop
                // over all probes.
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
            // A missing licence manager is treated as a setup error, not as a denied feature.
            if (LicenseManager == null) throw new InvalidOperationException();
            return LicenseManager.IsFeatureAvailable(Feature.BendLine);
        }

        protected override BendLineProbeViewModel CreateNewProbeViewModel(CameraPointPx position)
        {
            if (CoordinatesMapper == null)
            {
                throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");
            }

            // The reference DTO takes its 3D or 2D form from the coordinates mapper. It is then
            // turned into a view model the same way a stored probe is, so its defaults come from
            // the factory.
            var refProbeDto = ReferenceProbeFactory.Create<ReferenceBendLineProbeDto>(CoordinatesMapper.Is3D);
            var probeViewModel = CreateProbeViewModelFromDto(refProbeDto);
            // Start and end both sit at the click point, giving a zero-length line at first. For
            // example, a click at (120, 40) yields start = end = (120, 40).
            probeViewModel.StartPoint = position;
            probeViewModel.EndPoint = position;
            // Enabled only after the initial points have been placed.
            probeViewModel.AreAutomaticChangesAndNotificationsEnabled = true;
            return probeViewModel;
        }

        protected override BendLineProbeViewModel CreateProbeViewModelFromDto(ReferenceBendLineProbeDto refDto)
        {
            // Checked up front because it is read before the constructor call below. The other
            // services are checked inline in the argument list, and the first one found missing
            // throws.
            if (LicenseManager == null) throw new InvalidOperationException("Logic error - license manager is not assigned!");

            // Fallback strain type used when the definition has no coloured segments. Logarithmic
            // needs the PrivenexCore feature; otherwise it is linear.
            ColoredSegmentValueTypeDto strainType = LicenseManager.IsFeatureAvailable(Feature.PrivenexCore)
                                                    ? ColoredSegmentValueTypeDto.Strain
                                                    : ColoredSegmentValueTypeDto.Strain;

            // Arguments are evaluated left to right, so CoordinatesMapper has passed its own null
            // check before it is dereferenced for Is3D in the point computation options.
            var probeViewModel = new BendLineProbeViewModel(refDto.Id,
                                                            refDto.L0,
                                                            DialogService ?? throw new InvalidOperationException(),
                                                            _mediator, CoordinatesMapper ?? throw new InvalidOperationException(), LicenseManager, ProbeInfoProvider ?? throw new InvalidOperationException(), ShapeDetector ?? throw new InvalidOperationException(),
                                                            _layoutService, ValueConverterService ?? throw new InvalidOperationException(), IsApiDeviceRunning, PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, ProbeTypeDto.BendLine), CirclePairDetectionOptions.CreateFromDto(CirclePairDetectionOptionsDto ?? throw new InvalidOperationException()), SpecimenAiDetectionOptions.CreateFromDto(SpecimenAiDetectionOptionsDto ?? throw new InvalidOperationException()))
                                                {
                                                    Alias = refDto.Alias,
                                                    NumberOfDividers = refDto.InnerPoints.Count,
                                                    AreInnerMarkersMouseEditable = refDto.AreInnerMarkersMouseEditable,

                                                    ShowColoredSegments = refDto.SegmentValueType != ColoredSegmentValueTypeDto.None,
                                                    SelectedSegmentValueType = refDto.SegmentValueType != ColoredSegmentValueTypeDto.None ? refDto.SegmentValueType : strainType,
                                                    ScaleType = refDto.ScaleType,
                                                    CustomMinMaxDecimalPlaces = DecimalPlaces,
                                                    CustomMinValue = refDto.CustomMinMapValue,
                                                    CustomMaxValue = refDto.CustomMaxMapValue,
                                                    MaxRadius = refDto.MaxRadius,
                                                    ComputationMethod = refDto.ComputationMethod,
                                                    ApiTotalLengthOffset = refDto.ApiTotalLengthOffset,
                                                    InitialDeflection = refDto.InitialDeflection
                                                };
            // Detection options are an object on the view model that is updated in place after
            // construction, not an initializer property.
            probeViewModel.ProbeDetectionOptions.UpdateFromDto(refDto.ProbeDetectionOptions);
            // Computed value types are applied last, after every other setting from the DTO is in
            // place.
            TrySetProbeComputedValueTypes(refDto, probeViewModel);
            return probeViewModel;
        }
    }
}
