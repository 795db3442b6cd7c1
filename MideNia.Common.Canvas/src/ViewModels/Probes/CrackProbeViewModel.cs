/*
 * Crack probe view model that holds the width-line layout (count, uniform width, start offset),
 * the crack thresholds and the display toggles, and shows the width lines as camera lines. Layout
 * setters go through SetLayoutValue, which re-lays the lines out via UpdateLayout and publishes
 * ProbeParametersChanged; threshold setters only raise PropertyChanged, and the display toggles
 * also raise VisualPropertyChanged. SetReferencePositionsFrom rebuilds the width lines from the
 * probe's own layout values, while UpdateTrackedPositionsFrom takes them ready-made from the
 * tracked DTO. TryCreateReferenceDto packs everything back into a ReferenceCrackProbeDto, or
 * returns null while the guiding line has no world position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using MideNia.Common.Canvas.Notifications;
using MideNia.Common.Canvas.Resources;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using Privenex.WpfUtils;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry.Lines;
using MediatR;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Common.DataTypes.Geometry;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    /// <summary>
    /// Crack probe: a guiding line along the specimen with width lines placed from the start offset
    /// on; the crack is found where the strain (or the absolute extension) of the width lines passes
    /// the start and end thresholds.
    /// </summary>
    public class CrackProbeViewModel : LineProbeViewModel, ICrackLineMarkerViewModel,
        IComputedProbeViewModel<ReferenceCrackProbeDto, TrackedCrackProbeDto>
    {
        /// <summary>
        /// Used only by the catch in OnTryDetectCrackProbe, which reports the failure through the
        /// dialog service.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CrackProbeViewModel));

        private readonly IMediator _mediator;
        private readonly ICrackProbeDetectionService _edgeDetector;
        /// <summary>
        /// Turns offset, guiding line, count and width into world width lines; used by UpdateLayout
        /// and SetReferencePositionsFrom.
        /// </summary>
        private readonly ICrackProbeLayoutService _layoutService;

        private int _widthLineCount;
        private double _uniformWidth;
        private double _offset;
        private bool _keepSameThresholds;
        private bool _useAbsoluteThreshold;
        /// <summary>
        /// Both the strain pair and the absolute-extension pair are kept and written to the
        /// reference DTO, whichever one UseAbsoluteThreshold selects.
        /// </summary>
        private decimal _crackStrainStartThresholdPercent;
        private decimal _crackStrainEndThresholdPercent;
        private decimal _crackAbsoluteExtensionStartThreshold;
        private decimal _crackAbsoluteExtensionEndThreshold;
        /// <summary>
        /// Written to the DTO as its numeric value, so Linear goes out as degree 1.
        /// </summary>
        private PolynomialInterpolationDegree _interpolationDegree = PolynomialInterpolationDegree.Linear;
        private bool _canMoveWidthLines;
        private bool _showAxialLine = true;
        private bool _showCrackLine = true;
        private bool _showWidthLines = true;

        public CrackProbeViewModel(string id, IDialogService dialogService, IMediator mediator,
            IDisplayCoordinatesMapper mapper, IProbeInfoProvider probeInfoProvider, IShapeDetectionService shapeDetector,
            ICrackProbeDetectionService edgeDetector, ICrackProbeLayoutService layoutService,
            IMethodValueConverterService valueConverterService, ILicenseManager licenseManager, bool isApiDeviceRunning,
            PointComputationOptions computationOptions, CirclePairDetectionOptions circlePairDetectionOptions,
            SpecimenAiDetectionOptions specimenAiDetectionOptions)
            : base(ProbeTypeDto.CrackProbe, id, 0m, dialogService, mapper, probeInfoProvider, shapeDetector,
                valueConverterService, licenseManager, isApiDeviceRunning, computationOptions,
                circlePairDetectionOptions, specimenAiDetectionOptions)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _edgeDetector = edgeDetector ?? throw new ArgumentNullException(nameof(edgeDetector));
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            // The reference DTO keeps specimen AI options only.
            ProbeDetectionOptions.IsCirclePairDetectionSupported = false;
            // CanExecute follows IsInputEnabled, and ObservesProperty re-queries it on each
            // change, so the command greys out while a detection has input disabled.
            EdgeDetection = new EdgeDetectionOptionsViewModel
            {
                TryToDetectEdgesCommand = new Prism.Commands.DelegateCommand(OnTryDetectCrackProbe, () => IsInputEnabled)
                    .ObservesProperty(() => IsInputEnabled),
            };
        }

        /// <summary>
        /// Crack probe names leave L0 out; the tracked name is built from the alias and the crack
        /// length instead.
        /// </summary>
        protected override bool IsL0PartOfName => false;

        public EdgeDetectionOptionsViewModel EdgeDetection { get; }

        /// <summary>The width lines in camera pixels, in order from the start offset on.</summary>
        public IList<CameraLine> WidthLines { get; } = new List<CameraLine>();

        public int WidthLineCount
        {
            get => _widthLineCount;
            // A count of zero or less gives no width lines: UpdateLayout then passes an empty
            // list.
            set => SetLayoutValue(ref _widthLineCount, value);
        }

        public double UniformWidth
        {
            get => _uniformWidth;
            set => SetLayoutValue(ref _uniformWidth, value);
        }

        /// <summary>Distance along the guiding line from its start to the first width line.</summary>
        public double Offset
        {
            get => _offset;
            set => SetLayoutValue(ref _offset, value);
        }

        /// <summary>When set, the end threshold follows the start threshold.</summary>
        public bool KeepSameThresholds
        {
            get => _keepSameThresholds;
            set
            {
                // Nothing happens when the value is unchanged or keep is switched off. Switching
                // it on copies both start thresholds to the ends at once, e.g. start 2 % and end 5
                // % leave end at 2 %.
                if (!SetValue(ref _keepSameThresholds, value) || !value) return;
                CrackStrainEndThresholdPercent = CrackStrainStartThresholdPercent;
                CrackAbsoluteExtensionEndThreshold = CrackAbsoluteExtensionStartThreshold;
            }
        }

        public bool UseAbsoluteThreshold
        {
            get => _useAbsoluteThreshold;
            set => SetValue(ref _useAbsoluteThreshold, value);
        }

        public decimal CrackStrainStartThresholdPercent
        {
            get => _crackStrainStartThresholdPercent;
            set
            {
                // The end follows only when the start really changed. The end setter does not push
                // back, so an edited end differs from the start until the start changes next.
                if (SetValue(ref _crackStrainStartThresholdPercent, value) && KeepSameThresholds)
                    CrackStrainEndThresholdPercent = value;
            }
        }

        public decimal CrackStrainEndThresholdPercent
        {
            get => _crackStrainEndThresholdPercent;
            set => SetValue(ref _crackStrainEndThresholdPercent, value);
        }

        public decimal CrackAbsoluteExtensionStartThreshold
        {
            get => _crackAbsoluteExtensionStartThreshold;
            set
            {
                if (SetValue(ref _crackAbsoluteExtensionStartThreshold, value) && KeepSameThresholds)
                    CrackAbsoluteExtensionEndThreshold = value;
            }
        }

        public decimal CrackAbsoluteExtensionEndThreshold
        {
            get => _crackAbsoluteExtensionEndThreshold;
            set => SetValue(ref _crackAbsoluteExtensionEndThreshold, value);
        }

        public PolynomialInterpolationDegree InterpolationDegree
        {
            get => _interpolationDegree;
            set => SetValue(ref _interpolationDegree, value);
        }

        /// <summary>Width lines may be dragged one by one only in 2D.</summary>
        public bool CanMoveWidthLines
        {
            get => _canMoveWidthLines;
            set => SetValue(ref _canMoveWidthLines, value);
        }

        public bool ShowAxialLine
        {
            get => _showAxialLine;
            // The display toggles only redraw; they neither re-lay out the width lines nor publish
            // ProbeParametersChanged.
            set { if (SetValue(ref _showAxialLine, value)) RaiseVisualPropertyChanged(); }
        }

        public bool ShowCrackLine
        {
            get => _showCrackLine;
            set { if (SetValue(ref _showCrackLine, value)) RaiseVisualPropertyChanged(); }
        }

        public bool ShowWidthLines
        {
            get => _showWidthLines;
            set { if (SetValue(ref _showWidthLines, value)) RaiseVisualPropertyChanged(); }
        }

        protected override void UpdateLayout()
        {
            // While automatic changes are off, the width lines stay where they are.
            if (!AreAutomaticChangesAndNotificationsEnabled) return;
            // Null while the guiding line has no world position; the empty list then clears any
            // shown width lines.
            var guidingLine = GetWorldLine();
            var lines = guidingLine is null || WidthLineCount <= 0
                ? Array.Empty<Line3D>()
                : _layoutService.GetWidthLines(Offset, guidingLine.Value, WidthLineCount, UniformWidth);
            // Cast to nullable because SetWidthLines also takes tracked lines, whose entries may
            // be null.
            SetWidthLines(lines.Select(l => (Line3D?)l).ToList());
            RaiseVisualPropertyChanged();
        }

        private void OnTryDetectCrackProbe()
        {
            try
            {
                UpdateWorldCacheIfRequired();
                var guidingLine = GetWorldLine();
                if (guidingLine is null) return;

                DetectedCrackProbeDto detected;
                // Input stays disabled while the detector runs, also when it throws.
                using (UiEnabler.CreateWaitCursor(disabled => IsInputEnabled = !disabled))
                    detected = _edgeDetector.DetectCrackProbePosition(EdgeDetection.GetDto(), guidingLine.Value, UniformWidth, WidthLineCount, Offset);
                // A null result leaves the probe unchanged.
                if (detected is null) return;

                // The guiding line is set before the width so that the layout below uses the
                // detected line. If the width does not change, its setter does nothing, and only
                // the explicit UpdateLayout places the lines on the new guiding line.
                SetBaseLinePositionAndVisibility(detected.GuidingLine, true);
                UniformWidth = detected.UniformWidth;
                UpdateLayout();
                PublishNotification(new ProbeParametersChanged(this));
            }
            catch (Exception e)
            {
                // Any failure is logged and shown in a dialog, then swallowed so the command does
                // not throw.
                Log.DialogTaskException(e, DialogService, Strings.CrackProbeDetectionFailed);
            }
        }

        public void SetReferencePositionsFrom(ReferenceCrackProbeDto dto, bool entireProbe)
        {
            if (dto is null) throw new ArgumentNullException(nameof(dto));
            // A DTO of another probe is refused, so the ids of both must match exactly.
            if (dto.Id != Id)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

            // Only the guiding line and the alias come from the DTO; count, width, offset and
            // thresholds stay as the probe has them.
            SetBaseLinePositionAndVisibility(dto.GuidingLine, true);
            Alias = dto.Alias;
            // Reference data carries no displacement, so vectors of earlier tracking go.
            StartVectorPoint = null;
            EndVectorPoint = null;
            UpdateReferenceProbeName();
            var guidingLine = GetWorldLine();
            // Computed here directly, not through UpdateLayout, so the width lines are rebuilt
            // even while automatic changes are off.
            SetWidthLines(guidingLine is null || WidthLineCount <= 0
                ? new List<Line3D?>()
                : _layoutService.GetWidthLines(Offset, guidingLine.Value, WidthLineCount, UniformWidth).Select(l => (Line3D?)l).ToList());
        }

        public void UpdateTrackedPositionsFrom(TrackedCrackProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
        {
            if (dto is null) throw new ArgumentNullException(nameof(dto));
            if (vectorOptionsDto is null) throw new ArgumentNullException(nameof(vectorOptionsDto));
            if (dto.Id != Id)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

            // E.g. alias "C1", crack length 1.23456 and unit "mm" give "C1 c|1.2346|mm"; without a
            // length the name is the alias, or empty when that is null.
            Name = dto.CrackLength.Value is { } crackLength ? $"{Alias} c|{crackLength:F4}|{LengthUnitName}" : Alias ?? "";
            SetBaseLinePositionAndVisibility(dto.DisplayGuidingLine, false);
            (StartVectorPoint, EndVectorPoint) = GetDisplacementVectorEndPoints(vectorOptionsDto, dto.DisplayGuidingLine, dto.TrackedGuidingLine, dto.ReferenceGuidingLine);
            // The tracked lines are shown as delivered; a null list clears the width lines.
            SetWidthLines(dto.DisplayWidthLines ?? new List<Line3D?>());
        }

        private void SetWidthLines(IReadOnlyList<Line3D?> worldLines)
        {
            WidthLines.Clear();
            foreach (var worldLine in worldLines)
            {
                // A world line that does not map gives a CameraLine with null ends, so the camera
                // list keeps the same count and order as the world list.
                var cameraLine = TryConvertWorldLineToImage(worldLine);
                WidthLines.Add(new CameraLine(cameraLine?.Pt0, cameraLine?.Pt1));
            }
            // One notification for the whole rebuilt list, not one per line.
            OnPropertyChanged(nameof(WidthLines));
        }

        /// <summary>
        /// Hides the base method so that callers of this type get the crack-specific DTO; the
        /// generic override below returns the same object.
        /// </summary>
        public new ReferenceCrackProbeDto TryCreateReferenceDto(bool allowCoordinateMapping)
        {
            // Coordinates are refreshed only when the caller allows mapping; otherwise the cached
            // world line is used as it is.
            if (allowCoordinateMapping)
                UpdateWorldCacheIfRequired();
            var guidingLine = GetWorldLine();
            if (guidingLine is null)
                return null;

            // Only the computed quantities selected in the panel are requested.
            var computedValueTypes = ComputedItems.Where(o => o.IsSelected).Select(o => o.ValueType).ToList();
            return new ReferenceCrackProbeDto(Id, computedValueTypes, PrimaryComputationOptions.CreateDto(),
                EdgeDetection.GetDto(), ProbeDetectionOptions.SpecimenAiDetectionOptions.CreateDto())
            {
                Alias = Alias != Id ? Alias : null,
                GuidingLine = guidingLine.Value,
                LineCount = WidthLineCount,
                UniformWidth = (decimal)UniformWidth,
                StartOffset = (decimal)Offset,
                UseAbsoluteThreshold = UseAbsoluteThreshold,
                CrackStrainStartThresholdPercent = CrackStrainStartThresholdPercent,
                CrackStrainEndThresholdPercent = CrackStrainEndThresholdPercent,
                CrackAbsoluteExtensionStartThreshold = CrackAbsoluteExtensionStartThreshold,
                CrackAbsoluteExtensionEndThreshold = CrackAbsoluteExtensionEndThreshold,
                InterpolationDegree = (int)InterpolationDegree,
                ShowAxialLine = ShowAxialLine,
                ShowCrackLine = ShowCrackLine,
                ShowWidthLines = ShowWidthLines,
            };
        }

        public override ReferenceProbeDto TryCreateGenericReferenceDto(bool allowCoordinateMapping) =>
            TryCreateReferenceDto(allowCoordinateMapping);

        /// <summary>Sets a layout value; the width lines follow and listeners learn of the new parameters.</summary>
        private void SetLayoutValue<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // An unchanged value leads to no relayout and no notification.
            if (!SetValue(ref field, value, propertyName)) return;
            UpdateLayout();
            PublishNotification(new ProbeParametersChanged(this));
        }

        private bool SetValue<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Default equality, so for the double layout values only an exact match counts as
            // unchanged.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
