/*
 * Backs an extreme-line probe in the canvas UI. It holds the probe's own options and turns
 * advanced options on or off from the license. It sends scale and colored-segment settings through
 * the mediator, but only while a method is open. It rebuilds the inner segments from the world
 * line through the layout service. It also packs its current state into a reference DTO. The
 * explicit interface members pass straight through to the inherited methods of the same names.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using MediatR;
using Sentinel.Licensing;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels.Extensions;
using WpfCanvas.ProbeServices;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry.Lines;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    public class ExtremeLineProbeViewModel
        : ExtremeLineProbeBaseViewModel, IComputedProbeViewModel<ReferenceExtremeLineProbeDto, TrackedExtremeLineProbeDto>
    {
        /// <summary>
        /// Sends the IsMethodOpen query and the ChangeExtremeLineVisualProperties command from
        /// CommitVisualPropertiesAsync.
        /// </summary>
        private readonly IMediator _mediator;
        private readonly IExtremeLineLayoutService _layoutService;
        private bool _canDisplayAdvancedOptions;
        private bool _computeAllPoints;
        private bool _stopWhenLost;

        /// <summary>
        ///     Creates a new instance with empty values.
        /// </summary>
        public ExtremeLineProbeViewModel(string id, decimal l0, int l0SegmentCount,  IDialogService dialogService,
            IMediator mediator, IDisplayCoordinatesMapper mapper, ILicenseManager licenseManager,
            IProbeInfoProvider probeInfoProvider, IShapeDetectionService shapeDetector,
            IExtremeLineLayoutService layoutService, IMethodValueConverterService valueConverterService,
            bool isApiDeviceRunning, PointComputationOptions computationOptions, CirclePairDetectionOptions circlePairDetectionOptions,
            SpecimenAiDetectionOptions specimenAiDetectionOptions)
            : base(ProbeTypeDto.ExtremeLine, id, l0, l0SegmentCount, dialogService, mapper, licenseManager, probeInfoProvider,
                shapeDetector, valueConverterService, isApiDeviceRunning, computationOptions, circlePairDetectionOptions,
                specimenAiDetectionOptions)
        {
            _mediator = mediator;
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            // The license is checked only once, here, and the setter is private, so this flag
            // changes only when the view model is built.
            CanDisplayAdvancedOptions = licenseManager.IsFeatureAvailable(Feature.AdvancedTensileTracking);
        }

        /// <summary>
        ///     Extreme Line specific options.
        /// </summary>
        public TensileTrackerOptionsViewModel TensileTrackerOptions { get; } = new TensileTrackerOptionsViewModel()
        {
            ShowExtendedPointPredictionTooltip = true,
        };

        public override bool HideProbeModificationProperties => base.HideProbeModificationProperties;

        public bool CanDisplayAdvancedOptions
        {
            // A licensed feature still reports false while modification properties are hidden. For
            // example, a stored true with HideProbeModificationProperties true gives false.
            get => _canDisplayAdvancedOptions && !HideProbeModificationProperties;
            private set
            {
                // Returning early on an unchanged value avoids raising PropertyChanged again.
                if (_canDisplayAdvancedOptions == value)
                {
                    return;
                }
                _canDisplayAdvancedOptions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Whether all points are computed. Turning it off also turns off the colored segments.
        /// </summary>
        public bool ComputeAllPoints
        {
            get => _computeAllPoints;
            set
            {
                if (_computeAllPoints == value)
                {
                    return;
                }

                _computeAllPoints = value;
                OnPropertyChanged();

                // It is impossible that segments will be colored when not computed - so we reset the setting.
                if (!_computeAllPoints)
                {
                    // Colored segments are cleared but not brought back: turning ComputeAllPoints
                    // on again leaves ShowColoredSegments false until it is set again.
                    ShowColoredSegments = false;
                }
            }
        }

        /// <summary>
        ///     Stops tensile tracking and displaying of fitting extreme lines, when the point is lost.
        /// </summary>
        public bool StopWhenLost
        {
            get => _stopWhenLost;
            set
            {
                if (_stopWhenLost == value)
                {
                    return;
                }
                _stopWhenLost = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Calls through the interface reach the inherited SetReferencePositionsFrom with the same
        /// arguments.
        /// </summary>
        void IComputedProbeViewModel<ReferenceExtremeLineProbeDto, TrackedExtremeLineProbeDto>.SetReferencePositionsFrom(ReferenceExtremeLineProbeDto dto, bool entireProbe)
        {
            SetReferencePositionsFrom(dto, entireProbe);
        }

        protected override async Task CommitVisualPropertiesAsync()
        {
            // While automatic changes are disabled, no mediator request is sent at all.
            if (!AreAutomaticChangesAndNotificationsEnabled)
            {
                return;
            }

            // Calling notifications etc just doesn't make sense unless a method is open.
            var doesMethodExist = await _mediator.Send(new IsMethodOpen()).ConfigureAwait(true);

            if (!doesMethodExist)
            {
                return;
            }

            // Sends a snapshot of the current Id, ScaleType, custom min/max and
            // ShowColoredSegments. Later changes need another commit.
            await _mediator.Send(new ChangeExtremeLineVisualProperties(Id , ScaleType, CustomMinValue, CustomMaxValue,
                ShowColoredSegments)).ConfigureAwait(true);
        }

        void IComputedProbeViewModel<ReferenceExtremeLineProbeDto, TrackedExtremeLineProbeDto>.UpdateTrackedPositionsFrom(TrackedExtremeLineProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
        {
            UpdateTrackedPositionsFrom(dto, vectorOptionsDto);
        }

        protected override void RegenerateInnerSegments()
        {
            var line = GetWorldLine();
            // The segments come from L0 (converted from decimal to double) split into
            // L0SegmentCount parts along the world line. They are then marked as not computed and
            // a visual change is raised, so old computed values are not shown on the new layout.
            InnerSegmentsInternal = this.GetDividedSegments(_layoutService, (double)L0, L0SegmentCount, line);
            SetInnerSegmentsAsNotComputed();
            RaiseVisualPropertyChanged();
        }

        public ReferenceExtremeLineProbeDto TryCreateReferenceDto(bool allowCoordinateMapping)
        {
            if (allowCoordinateMapping)
            {
                // Without mapping, the cached world line is used as it stands, which may still be
                // empty.
                UpdateWorldCacheIfRequired();
            }

            var directionLine = GetWorldLine();

            if (directionLine == null)
            {
                // A null result means no direction line is available yet; callers must handle it.
                return null;
            }
            
            // Only the value types of the selected computed items go into the DTO.
            var computedItems = ComputedItems
                .Where(o => o.IsSelected)
                .Select(o => o.ValueType)
                .ToList();

            var pointComputationOptionsDto = PrimaryComputationOptions.CreateDto();
            var specimenClassificationOptions = ProbeDetectionOptions.SpecimenAiDetectionOptions.CreateDto();

            // Alias is kept only when it differs from Id, so Alias "A" with Id "A" is stored as
            // null. AverageUntilAbsStrainPercentReached carries the threshold only when averaging
            // is switched on, and is null otherwise.
            var result = new ReferenceExtremeLineProbeDto(Id, computedItems, pointComputationOptionsDto, specimenClassificationOptions)
            {
                Alias = Alias != Id ? Alias : null ,

                L0 = L0 ,
                ApiTotalLengthOffset = ApiTotalLengthOffset,

                L0SegmentCount = L0SegmentCount,
                DirectionLine = directionLine.Value ,
                ComputeAllPoints = ComputeAllPoints ,
                StopTrackingWhenLost = StopWhenLost ,
                AverageUntilAbsStrainPercentReached = AverageUntilAbsStrainThresholdPercent ? AbsStrainThresholdPercent : null ,
                TensileTrackerOptions = TensileTrackerOptions.GetDto() ,
                ScaleType = ScaleType ,
                CustomMinMapValue = CustomMinValue ,
                CustomMaxMapValue = CustomMaxValue ,
                ShowStrainDistribution = ShowColoredSegments
            };
            
            return result;
        }

        /// <summary>
        /// Returns the same DTO typed as the base ReferenceProbeDto, so it is also null when there
        /// is no direction line.
        /// </summary>
        public override ReferenceProbeDto TryCreateGenericReferenceDto(bool allowCoordinateMapping)
        {
            return TryCreateReferenceDto(allowCoordinateMapping);
        }
    }
}
