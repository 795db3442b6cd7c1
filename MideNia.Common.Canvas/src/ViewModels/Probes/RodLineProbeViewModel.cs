/*
 * Drives a rod-line probe: a line between two endpoints split into inner segments, plus a
 * reference-point distance and velocity and strain thresholds kept for export. Setting
 * ReferencePointsDistance rebuilds the segments through the layout service. A template size change
 * in the primary computation options recomputes that distance from the average pixel size.
 * TryCreateReferenceDto packs the line geometry, thresholds and display settings into a reference
 * DTO. CommitVisualPropertiesAsync sends the visual settings through MediatR, but only while
 * automatic changes are enabled and a method is open.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry.Lines;
using MediatR;
using Sentinel.Licensing;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels.Extensions;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    public class RodLineProbeViewModel : ExtremeLineProbeBaseViewModel, IRodLineProbeViewModel
    {
        /// <summary>
        /// Used only to check whether a method is open and to send visual property changes.
        /// </summary>
        private readonly IMediator _mediator;
        /// <summary>
        /// Splits the world line into inner segments in RegenerateInnerSegments.
        /// </summary>
        private readonly IRodLineLayoutService _layoutService;
        /// <summary>
        /// World-space spacing equal to average pixel size times the larger template side. It is
        /// set through the property so the segments regenerate.
        /// </summary>
        private double _referencePointsDistance;
        private double _velocityThresholdPxPerFrame;
        private decimal _linearStrainThresholdPercent;

        internal RodLineProbeViewModel(
            string id,
            decimal l0,
            int l0SegmentCount,
            IDialogService dialogService,
            IMediator mediator,
            IDisplayCoordinatesMapper mapper,
            ILicenseManager licenseManager,
            IProbeInfoProvider probeInfoProvider,
            IShapeDetectionService shapeDetector,
            IRodLineLayoutService layoutService,
            IMethodValueConverterService valueConverterService,
            bool isApiDeviceRunning,
            PointComputationOptions computationOptions,
            CirclePairDetectionOptions circlePairDetectionOptions,
            SpecimenAiDetectionOptions specimenAiDetectionOptions)
            : base(ProbeTypeDto.RodLine, id, l0, l0SegmentCount, dialogService, mapper, licenseManager,
                probeInfoProvider, shapeDetector, valueConverterService, isApiDeviceRunning, computationOptions,
                circlePairDetectionOptions, specimenAiDetectionOptions)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            // Circle-pair detection is turned off for this probe type after the base constructor
            // has set up the detection options.
            ProbeDetectionOptions.IsCirclePairDetectionSupported = false;
        }

        public double ReferencePointsDistance
        {
            get => _referencePointsDistance;
            set
            {
                // Exact double comparison, so any different value, however small, triggers a
                // segment rebuild.
                if (_referencePointsDistance == value)
                {
                    return;
                }

                _referencePointsDistance = value;
                OnPropertyChanged();
                // Segments are rebuilt after listeners are notified, so every distinct value
                // causes a full regeneration.
                RegenerateInnerSegments();
            }
        }

        public double VelocityThresholdPxPerFrame
        {
            get => _velocityThresholdPxPerFrame;
            set
            {
                if (_velocityThresholdPxPerFrame == value)
                {
                    return;
                }

                _velocityThresholdPxPerFrame = value;
                OnPropertyChanged();
            }
        }

        public decimal LinearStrainThresholdPercent
        {
            get => _linearStrainThresholdPercent;
            set
            {
                if (_linearStrainThresholdPercent == value)
                {
                    return;
                }

                _linearStrainThresholdPercent = value;
                OnPropertyChanged();
            }
        }

        protected override void PrimaryComputationOptionsOnPropertyChanged(object sender,
            PropertyChangedEventArgs args)
        {
            // Only template width or height changes affect the distance. The base handler still
            // runs afterwards for every property.
            if (args.PropertyName == nameof(PointComputationOptions.TemplateWidthPx) ||
                args.PropertyName == nameof(PointComputationOptions.TemplateHeightPx))
            {
                UpdateReferencePointsDistance();
            }

            base.PrimaryComputationOptionsOnPropertyChanged(sender, args);
        }

        /// <summary>
        /// These explicit interface members forward to the class's SetReferencePositionsFrom and
        /// UpdateTrackedPositionsFrom overloads.
        /// </summary>
        void IComputedProbeViewModel<ReferenceRodLineProbeDto, TrackedRodLineProbeDto>.SetReferencePositionsFrom(
            ReferenceRodLineProbeDto dto, bool entireProbe)
        {
            SetReferencePositionsFrom(dto, entireProbe);
        }

        void IComputedProbeViewModel<ReferenceRodLineProbeDto, TrackedRodLineProbeDto>.UpdateTrackedPositionsFrom(
            TrackedRodLineProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
        {
            UpdateTrackedPositionsFrom(dto, vectorOptionsDto);
        }

        public void UpdateReferencePointsDistance()
        {
            // Uses the start point's camera, or camera 0 when there is no start point. For
            // example, average pixel size 0.05 with a 31×21 px template gives 0.05 × 31 = 1.55
            // world units.
            var avgPixelSize = CoordinatesMapper.GetAveragePixelSize(StartPoint?.CameraIndex ?? 0);
            var maxTemplateSize = Math.Max(TemplateWidth, TemplateHeight); //localization is at the center of template
            // Assigning through the property regenerates the segments only when the value actually
            // changes.
            ReferencePointsDistance = avgPixelSize * maxTemplateSize;
        }

        public ReferenceRodLineProbeDto TryCreateReferenceDto(bool allowCoordinateMapping)
        {
            var worldLine =
                GetWorldLine(); //returns null if some endpoint is placed outside of any image OR second point is null
            if (worldLine == null)
            {
                return null;
            }

            var computedValueTypes = ComputedItems.Where(o => o.IsSelected).Select(o => o.ValueType).ToList();
            var computationOptionsDto = PrimaryComputationOptions.CreateDto();
            var detectionOptionsDto = ProbeDetectionOptions.SpecimenAiDetectionOptions.CreateDto();
            // An alias equal to Id is written as null. PointsDistance exports the current
            // ReferencePointsDistance, and ShowStrainDistribution mirrors ShowColoredSegments.
            var dto = new ReferenceRodLineProbeDto(Id, computedValueTypes, computationOptionsDto, detectionOptionsDto)
            {
                Alias = Alias != Id ? Alias : null,
                L0 = L0,
                ApiTotalLengthOffset = ApiTotalLengthOffset,
                L0SegmentCount = L0SegmentCount,
                DirectionLine = worldLine.Value,
                PointsDistance = ReferencePointsDistance,
                VelocityThresholdPxPerFrame = VelocityThresholdPxPerFrame,
                LinearStrainThresholdPercent = LinearStrainThresholdPercent,
                ShowStrainDistribution = ShowColoredSegments,
                ScaleType = ScaleType,
                CustomMinMapValue = CustomMinValue,
                CustomMaxMapValue = CustomMaxValue,
            };

            return dto;
        }

        public override ReferenceProbeDto TryCreateGenericReferenceDto(bool allowCoordinateMapping)
        {
            return TryCreateReferenceDto(allowCoordinateMapping);
        }

        protected override async Task CommitVisualPropertiesAsync()
        {
            // Nothing is committed while automatic changes are disabled, so programmatic updates
            // send no commands.
            if (!AreAutomaticChangesAndNotificationsEnabled)
            {
                return;
            }

            // Visual settings are sent only when IsMethodOpen reports an open method; otherwise
            // the change stays local to the view model.
            var isOpen = await _mediator.Send(new IsMethodOpen());
            if (!isOpen)
            {
                return;
            }

            await _mediator.Send(new ChangeRodLineVisualProperties(Id, ScaleType,
                CustomMinValue, CustomMaxValue, ShowColoredSegments));
        }

        protected override void RegenerateInnerSegments()
        {
            var worldLine = GetWorldLine(); //returns null if some endpoint is placed outside of any image 
            // L0 is converted from decimal to double for the layout, and a null world line is
            // passed to GetDividedSegments as is.
            InnerSegmentsInternal = this.GetDividedSegments(_layoutService, (double)L0, L0SegmentCount, worldLine);
            // The fresh segments are marked not computed before the visuals are refreshed.
            SetInnerSegmentsAsNotComputed();
            RaiseVisualPropertyChanged();
        }
    }
}
