/*
 * Keeps a transversal line probe in step between its camera (pixel) drawing and its world
 * coordinates: an axial base line plus WidthLineCount width lines laid across it, a world-line
 * cache (_worldWidthLines) kept index-aligned with WidthLines, and optional detection-range lines
 * and displacement vectors. Layout changes go through DivideLineUniformly, which rebuilds the
 * world cache from UniformWidth and then refreshes the range lines, AverageWidth and the probe
 * name. Edge detection moves the camera lines, then remaps them to world while keeping previous
 * world entries for lines that no longer map. Reference and tracked DTOs load world lines back
 * into both collections, and TryCreateReferenceDto turns the current state into a
 * ReferenceTransLineProbeDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using MideNia.Common.Canvas.Notifications;
using MideNia.Common.Canvas.Resources;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using Privenex.WpfUtils;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using Prism.Commands;
using Prism.Regions;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Common.DataTypes.Geometry;
using WpfCanvas.Overlays.Elements;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels.Extensions;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    /// <summary>
    /// View model that manages position and state of a transversal line probe.
    /// </summary>
    public class TransLineProbeViewModel : LineProbeViewModel, ITransLineMarkerViewModel,
        IComputedProbeViewModel<ReferenceTransLineProbeDto, TrackedTransLineProbeDto>
    {
        /// <summary>
        /// Selects the label used in the probe Name: "w", "Min w" or "Avg w" before the formatted
        /// width.
        /// </summary>
        private enum WidthValueType
        {
            Uniform,
            Minimum,
            Average,
        }

        /// <summary>
        /// Shared by every instance; used to report edge detection failures through the dialog
        /// service.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(TransLineProbeViewModel));

        private readonly ITransLineDetectionService _transLineDetector;
        private readonly ITransLineLayoutService _layoutService;
        private readonly IMethodValueConverterService _valueConverterService;

        private int _widthLineCount;
        private decimal _uniformWidth;
        private decimal? _specimenDiameter;
        private bool _isWidthMaintained;
        private bool _isAxialLineTracked;
        private bool _canDisplayAdvancedOptions;
        private bool _areWidthLinesOverEndPoints;
        private CameraLine? _prominentWidthLine;
        private decimal? _averageWidth;

        /// <summary>
        /// World-coordinate cache kept index-aligned with WidthLines; a null entry means that width
        /// line has no world mapping yet, and GetWorldWidthLines(true) tries to map only those
        /// entries.
        /// </summary>
        private Line3D?[] _worldWidthLines = Array.Empty<Line3D?>();
        
        /// <summary>
        /// Items are replaced in place rather than the list being reassigned, so every change
        /// raises PropertyChanged(nameof(WidthLines)) by hand.
        /// </summary>
        public IList<CameraLine> WidthLines { get; } = new List<CameraLine>();
       
        /// <summary>
        /// Empty while the detection range is hidden; otherwise it holds one range line per width
        /// line.
        /// </summary>
        private IList<CameraLine> _detectionRangeLines = Array.Empty<CameraLine>();
        
        private IList<CameraPointPx?> _widthLineStartVectorPoints = Array.Empty<CameraPointPx?>();
       
        private IList<CameraPointPx?> _widthLineEndVectorPoints = Array.Empty<CameraPointPx?>();

        public TensileTrackerOptionsViewModel TensileTrackerOptions { get; } =
            new TensileTrackerOptionsViewModel();

        public TransLineProbeViewModel(string? id, decimal l0, IDialogService dialogService,
            IDisplayCoordinatesMapper mapper,
            IProbeInfoProvider probeInfoProvider, IShapeDetectionService shapeDetector,
            ITransLineDetectionService transLineDetector, ITransLineLayoutService layoutService,
            IMethodValueConverterService valueConverterService, ILicenseManager licenseManager,
            bool isApiDeviceRunning,
            PointComputationOptions computationOptions, PointComputationOptions transComputationOptions,
            CirclePairDetectionOptions circlePairDetectionOptions,
            SpecimenAiDetectionOptions specimenAiDetectionOptions)
            : base(ProbeTypeDto.TransLine, id, l0, dialogService, mapper, probeInfoProvider, shapeDetector,
                valueConverterService, licenseManager, isApiDeviceRunning, computationOptions,
                circlePairDetectionOptions, specimenAiDetectionOptions)
        {
            // The trans-line detector and the layout service are required; the value converter is
            // stored without a null check, but DivideLineUniformly and RefreshAverageWidth use it
            // only once SpecimenDiameter has a value.
            _transLineDetector = transLineDetector ??
                                 throw new ArgumentNullException(nameof(transLineDetector));
            _layoutService = layoutService ??
                             throw new ArgumentNullException(nameof(layoutService));
            _valueConverterService = valueConverterService;

            TransComputationOptions = transComputationOptions ??
                                      throw new ArgumentNullException(nameof(transComputationOptions));
            // Lets template size changes refresh the width-line template properties; see
            // TransComputationOptionsOnPropertyChanged.
            TransComputationOptions.PropertyChanged += TransComputationOptionsOnPropertyChanged;

            EdgeDetection = new EdgeDetectionOptionsViewModel
            {
                TryToDetectEdgesCommand = new DelegateCommand(() => OnTryDetectEdges(true), () => IsInputEnabled)
                    .ObservesProperty(() => IsInputEnabled),
            };
            EdgeDetection.PropertyChanged += EdgeDetectionOnPropertyChanged;

            // Set once from the license; the getter still hides advanced options while probe
            // modification properties are hidden.
            CanDisplayAdvancedOptions = licenseManager.IsFeatureAvailable(Feature.UltimateProbeOptions);
        }

        public override bool HideProbeModificationProperties => base.HideProbeModificationProperties;

        public bool CanDisplayAdvancedOptions
        {
            get => _canDisplayAdvancedOptions && !HideProbeModificationProperties;
            private set
            {
                if (_canDisplayAdvancedOptions == value) return;
                _canDisplayAdvancedOptions = value;
                OnPropertyChanged();
            }
        }

        public decimal? SpecimenDiameter
        {
            get => _specimenDiameter;
            set
            {
                if (_specimenDiameter == value) return;
                _specimenDiameter = value;
                OnPropertyChanged();
                // The diameter changes the width correction factor, so the average is recomputed
                // from the cached world lines; the lines themselves are not laid out again here.
                RefreshAverageWidth();
            }
        }

        #region Transversal marker interface implementation

        /// <summary>
        /// Explicit implementation that reads the base line's world position through GetWorldLine
        /// each time it is accessed.
        /// </summary>
        Line3D? ITransversalMarkerViewModel.WorldLine => GetWorldLine();

        public IList<CameraLine> DetectionRangeLines
        {
            get => _detectionRangeLines;
            private set
            {
                // No equality check, so assigning the same array instance still raises
                // PropertyChanged; UpdateDetectionRangeLines relies on this when it refills the
                // existing array.
                _detectionRangeLines = value;
                OnPropertyChanged();
            }
        }

        public CameraLine? ProminentWidthLine
        {
            get => _prominentWidthLine;
            private set
            {
                if (Equals(_prominentWidthLine, value)) return;
                _prominentWidthLine = value;
                OnPropertyChanged();
            }
        }

        public IList<CameraPointPx?> WidthLineStartVectorPoints
        {
            get => _widthLineStartVectorPoints;
            private set
            {
                _widthLineStartVectorPoints = value;
                OnPropertyChanged();
            }
        }

        public IList<CameraPointPx?> WidthLineEndVectorPoints
        {
            get => _widthLineEndVectorPoints;
            private set
            {
                _widthLineEndVectorPoints = value;
                OnPropertyChanged();
            }
        }

        #endregion Transversal marker interface implementation

        /// <summary>
        /// Returns 0 when the template is hidden or no trans options exist, so nothing is drawn for
        /// it.
        /// </summary>
        public int WidthLineTemplateWidth => !HideTemplate
            ? TransComputationOptions?.TemplateWidthPx ?? 0
            : 0;

        public int WidthLineTemplateHeight => !HideTemplate
            ? TransComputationOptions?.TemplateHeightPx ?? 0
            : 0;

        protected override bool HideTemplate => base.HideTemplate;

        public int WidthLineCount
        {
            get => _widthLineCount;
            set
            {
                if (_widthLineCount == value) return;
                _widthLineCount = value;
                OnPropertyChanged();
                // A new count needs a new layout; DivideLineUniformly rebuilds the world cache for
                // the new number of lines.
                DivideLineUniformly();
                // Aligning edges and showing detection ranges are offered only when there is more
                // than one width line.
                EdgeDetection.IsEdgesAlignmentEnabled = value > 1;
                EdgeDetection.IsDetectionRangeShownEnabled = value > 1;

                RaiseVisualPropertyChanged();
                this.PublishNotification(new ProbeParametersChanged(this));
            }
        }

        public decimal UniformWidth
        {
            get => _uniformWidth;
            set
            {
                if (Equals(_uniformWidth, value)) return;
                _uniformWidth = value;
                // AreWidthLinesDifferent compares AverageWidth with UniformWidth, so it can change
                // whenever UniformWidth changes.
                OnPropertyChanged(nameof(AreWidthLinesDifferent));
                OnPropertyChanged();
                // While the width is maintained, the existing width lines stay where they are and
                // only the stored value changes.
                if (!IsWidthMaintained)
                {
                    DivideLineUniformly();
                }

                RaiseVisualPropertyChanged();
                this.PublishNotification(new ProbeParametersChanged(this));
            }
        }

        public bool IsWidthMaintained
        {
            get => _isWidthMaintained;
            set
            {
                if (_isWidthMaintained == value) return;
                _isWidthMaintained = value;
                OnPropertyChanged();
                // The name shows the average only when the lines differ from the uniform width and
                // the width is no longer maintained; in every other case it shows the uniform
                // width.
                if (AreWidthLinesDifferent && !value)
                {
                    // Using the opportunity of maintaining when lines differ to update name
                    UpdateReferenceProbeName(WidthValueType.Average, AverageWidth);
                }
                else
                {
                    UpdateReferenceProbeName(WidthValueType.Uniform, UniformWidth);
                }

                RaiseVisualPropertyChanged();
                this.PublishNotification(new ProbeParametersChanged(this));
            }
        }

        /// <summary>
        /// Indicates the axial line markers are fixed size which also is used for tracking during measurement. When <b>false</b>, template coordinates and size are hidden from UI and set to zero!
        /// </summary>
        public bool IsAxialLineTracked
        {
            get => _isAxialLineTracked;
            set
            {
                if (_isAxialLineTracked == value) return;
                _isAxialLineTracked = value;
                // TemplateWidthProtected and TemplateHeightProtected return 0 unless the axial
                // line is tracked, so their derived properties must be notified as well.
                OnPropertyChanged(nameof(TemplateWidthProtected));
                OnPropertyChanged(nameof(TemplateHeightProtected));
                OnPropertyChanged();
                OnPropertyChanged(nameof(TemplateWidth));
                OnPropertyChanged(nameof(TemplateHeight));

                // Turning tracking off disables the axial computed items, collapses them and
                // clears the selection of their sub-items; turning it on only re-enables them.
                foreach (var item in CategorizedComputedItems.Where(item => item.IsAxial))
                {
                    item.IsEnabled = value;
                    if (!value)
                    {
                        item.IsExpanded = false;
                        foreach (var subitem in item.ComputedItems) subitem.IsSelected = false;
                    }
                }

                // Advanced computed items follow the same rule: disabled and deselected while the
                // axial line is not tracked.
                AreAdvancedComputedItemsEnabled = value;
                if (!value)
                {
                    AreAdvancedComputedItemsExpanded = false;
                    foreach (var item in AdvancedComputedItems) item.IsSelected = false;
                }

                RaiseVisualPropertyChanged();
                this.PublishNotification(new ProbeParametersChanged(this));
            }
        }

        /// <summary>
        /// Mean world length of the mappable width lines after the correction factor is applied;
        /// null when no width line maps to world.
        /// </summary>
        private decimal? AverageWidth
        {
            get => _averageWidth;
            set
            {
                if (_averageWidth == value) return;
                _averageWidth = value;
                OnPropertyChanged(nameof(AreWidthLinesDifferent));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tolerance of 0.001: an AverageWidth of 10.0005 against a UniformWidth of 10 gives
        /// 0.0005, so this is false; 10.002 gives true. With no average it is false.
        /// </summary>
        public bool AreWidthLinesDifferent => AverageWidth.HasValue ? Math.Abs(AverageWidth.Value - UniformWidth) > 0.001M : false;

        public bool AreWidthLinesOverEndPoints
        {
            get => _areWidthLinesOverEndPoints;
            set
            {
                if (_areWidthLinesOverEndPoints == value) return;
                _areWidthLinesOverEndPoints = value;
                OnPropertyChanged();
                // Whether the lines cover the end points changes the layout, so the lines are
                // divided again.
                DivideLineUniformly();

                RaiseVisualPropertyChanged();
                this.PublishNotification(new ProbeParametersChanged(this));
            }
        }

        public EdgeDetectionOptionsViewModel EdgeDetection { get; }

        /// <summary>
        /// When the axial line is not tracked, template size is forced to 0, which matches the
        /// IsAxialLineTracked documentation.
        /// </summary>
        protected override int TemplateWidthProtected => IsAxialLineTracked ? base.TemplateWidthProtected : 0;

        protected override int TemplateHeightProtected => IsAxialLineTracked ? base.TemplateHeightProtected : 0;

        protected override void UpdateReferenceProbeName()
        {
            // Same choice as in IsWidthMaintained: average width only when the lines differ and
            // the width is not maintained.
            if (AreWidthLinesDifferent && !IsWidthMaintained)
            {
                UpdateReferenceProbeName(WidthValueType.Average, AverageWidth);
            }
            else
            {
                UpdateReferenceProbeName(WidthValueType.Uniform, UniformWidth);
            }
        }

        private void UpdateReferenceProbeName(WidthValueType valueType, decimal? width)
        {
            // Formats the width with four decimals followed by the length unit; any value outside
            // the enum leaves Name unchanged.
            Name = valueType switch
            {
                WidthValueType.Uniform =>
                    $"{Alias} w|{width:F4}|{LengthUnitName}",
                WidthValueType.Minimum =>
                    $"{Alias} Min w|{width:F4}|{LengthUnitName}",
                WidthValueType.Average =>
                    $"{Alias} Avg w|{width:F4}|{LengthUnitName}",
                _ =>
                    Name,
            };
        }

        private void OnTryDetectEdges(bool notifyProbeParamsChanged)
        {
            try
            {
                // The wait cursor disables input for the duration of the block and restores it on
                // dispose, which includes the early return below.
                using (UiEnabler.CreateWaitCursor(disabled => IsInputEnabled = !disabled))
                {
                    var options = EdgeDetection.GetDto();

                    if (EdgeDetection.AlignAxialLine)
                    {
                        var axialLine = GetWorldLine();
                        // Without a world axial line nothing is detected; because this return is
                        // inside the try, the average, name and notification updates below are
                        // skipped as well.
                        if (!axialLine.HasValue) return;

                        // Uses the mean of the detected widths when known, otherwise the
                        // configured uniform width, as the expected sample width for centre
                        // detection.
                        var width = (double) (AverageWidth ?? UniformWidth);
                        axialLine = _transLineDetector.DetectSampleCenter(options, axialLine.Value, width, CoordinatesMapper);
                        if (axialLine.HasValue)
                        {
                            SetBaseLinePositionAndVisibility(axialLine.Value, true);
                            // The axial line moved, so the width lines are laid out again along it
                            // before their edges are detected.
                            DivideLineUniformly();
                        }
                    }

                    // The detector works on this tuple list and its entries are read back
                    // afterwards; the list is built from WidthLines, so the counts match in the
                    // loop below.
                    var widthCameraLines = WidthLines.Select(wl => (wl.StartPoint, wl.EndPoint)).ToList();
                    _transLineDetector.DetectClosestEdgesPx(options, widthCameraLines, EdgeDetection.AreEdgesAligned);

                    // Keeps a reference to the current cache array; the reassignment a few lines
                    // down leaves this old array, with its previous world lines, intact.
                    var previousWidthLines = GetWorldWidthLines(true);
                    for (var i = 0; i < widthCameraLines.Count; i++) WidthLines[i] = new CameraLine(widthCameraLines[i].Item1, widthCameraLines[i].Item2);
                    OnPropertyChanged(nameof(WidthLines));
                    UpdateDetectionRangeLines();
                    // An empty cache forces every moved camera line to be mapped to world again by
                    // the next GetWorldWidthLines(true).
                    _worldWidthLines = new Line3D?[widthCameraLines.Count];
                    
                    // Preserving mapping result from before tune-up instead of forcing unknown lines "known" from the GetWorldWidthLines().
                    var widthLines = GetWorldWidthLines(true);
                    for (var i = 0; i < widthLines.Length; i++)
                    {
                        // A line that can no longer be mapped keeps its previous world line rather
                        // than staying null.
                        if (!widthLines[i].HasValue) _worldWidthLines[i] = previousWidthLines[i];
                    }
                }
                RefreshAverageWidth();
                UpdateReferenceProbeName();

                RaiseVisualPropertyChanged();
                if (notifyProbeParamsChanged)
                {
                    this.PublishNotification(new ProbeParametersChanged(this));
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from the detector, is logged and shown as an
                // edge-detection error dialog instead of being propagated.
                Log.DialogTaskException(e, DialogService, Strings.EdgeDetectionFailed);
            }
        }

        private void RefreshAverageWidth()
        {
            // Unmappable lines are left out. For example, if 2 of 3 lines map with lengths 12 and
            // 12 and the correction factor is 1.2, AverageWidth is 10; if none map, it becomes
            // null.
            var worldWidthLines = GetWorldWidthLines(true).
                Where(o => o.HasValue).
                Select(o => o!.Value).
                ToArray();
            var widthCorrectionFactor = SpecimenDiameter.HasValue ? _valueConverterService.GetWidthCorrectionFactor(SpecimenDiameter.Value) : 1.0;
            AverageWidth = worldWidthLines.Length > 0 ? (decimal) worldWidthLines.Average(o => o.Length / widthCorrectionFactor) : null;
        }

        /// <summary>
        /// Allows committing width line position based on UI input without losing mapping result.
        /// </summary>
        /// <param name="widthLineIndex">0-based width line index.</param>
        public void CommitWidthLinePositionChange(int widthLineIndex)
        {
            if (widthLineIndex < 0 || widthLineIndex >= WidthLines.Count)
                throw new ArgumentOutOfRangeException(nameof(widthLineIndex));

            // Captured before UpdateCachedWidthLine overwrites this slot, so it can be restored if
            // the new camera position does not map.
            var oldWorldLine = _worldWidthLines[widthLineIndex];
            // Maps both ends of the edited camera line in parallel and writes the result, or null,
            // into the cache.
            UpdateCachedWidthLine(widthLineIndex, true);

            // If the line hadn't been known before (result was UnknownWillFail) it mustn't become known (Success) in a sense we would try to map existing invalid point taken from image onto world.
            if (!_worldWidthLines[widthLineIndex].HasValue)
            {
                _worldWidthLines[widthLineIndex] = oldWorldLine; // That line is just invalid.

                // World line isn't known, now project camera line back to make it "unknown" again (i.e. still not mapped to world).
                var newCameraLine = TryConvertWorldLineToImage(oldWorldLine);
                if (!newCameraLine.HasValue)
                {
                    throw new InvalidOperationException("Logic error - the world line no longer maps to camera, although it must have happened fine before.");
                }

                // We preserved a world line knowledge unit of knowledge UnknownWillFail, so the result must have changed from Success to WillFail.
                WidthLines[widthLineIndex] = new CameraLine(
                    newCameraLine.Value.Pt0.WithResult(WidthLines[widthLineIndex].StartPoint?.WorldMappingResult ?? WorldMappingResult.NotFound),
                    newCameraLine.Value.Pt1.WithResult(WidthLines[widthLineIndex].EndPoint?.WorldMappingResult ?? WorldMappingResult.NotFound));

                // Only this index's range line is recomputed; when ranges are hidden the list is
                // empty and the index check skips the write.
                var detectionRangeLine = _transLineDetector.GetDetectionRangeLine((WidthLines[widthLineIndex].StartPoint, WidthLines[widthLineIndex].EndPoint));
                if (widthLineIndex < DetectionRangeLines.Count)
                    DetectionRangeLines[widthLineIndex] = new CameraLine(detectionRangeLine.Item1, detectionRangeLine.Item2);
            }

            OnPropertyChanged(nameof(WidthLines));
            RaiseVisualPropertyChanged();
        }

        protected override void UpdateLayout()
        {
            // Does nothing while automatic changes are switched off, so layout is not rebuilt
            // during that time.
            if (!AreAutomaticChangesAndNotificationsEnabled) return;
            DivideLineUniformly();
            // Automatic detection passes false so no ProbeParametersChanged is published; it
            // raises the visual change itself, which is why the else branch does it directly.
            if (EdgeDetection.AreEdgesDetectedAutomatically) OnTryDetectEdges(false);
            else RaiseVisualPropertyChanged();
        }

        public void SetReferencePositionsFrom(ReferenceTransLineProbeDto dto, bool entireProbe)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            // Only data carrying this probe's Id may be applied.
            if (dto.Id != Id)
                throw new InvalidOperationException("Cannot update probe '" + Id + "' with data from '" + dto.Id +
                                                    "'.");

            SetBaseLinePositionAndVisibility(dto.Line, true);
            L0 = dto.L0;
            Alias = dto.Alias;

            // Tracking visuals, such as vectors and the prominent minimum-width line, are cleared
            // because reference positions are shown now.
            StartVectorPoint = null;
            EndVectorPoint = null;
            ProminentWidthLine = null;

            // The DTO must carry exactly WidthLineCount lines, otherwise UpdateWidthLines throws.
            UpdateWidthLines(dto.WidthLines);
            UpdateDetectionRangeLines();
            WidthLineStartVectorPoints = Array.Empty<CameraPointPx?>();
            WidthLineEndVectorPoints = Array.Empty<CameraPointPx?>();

            RefreshAverageWidth();
            UpdateReferenceProbeName();

            if (entireProbe)
            {
                // Goes through the UniformWidth setter, which lays the lines out again unless
                // IsWidthMaintained is true, and also republishes ProbeParametersChanged.
                UniformWidth = dto.UniformWidth;
            }
        }

        public void UpdateTrackedPositionsFrom(TrackedTransLineProbeDto dto,
            MethodVectorOptionsDto vectorOptionsDto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            if (vectorOptionsDto == null) throw new ArgumentNullException(nameof(vectorOptionsDto));
            if (dto.Id != Id)
                throw new InvalidOperationException("Cannot update probe '" + Id + "' with data from '" + dto.Id +
                                                    "'.");

            SetBaseLinePositionAndVisibility(dto.DisplayLine, false);

            // The displacement vector's end points are built from the display, tracked and
            // reference positions of the base line.
            var ends = GetDisplacementVectorEndPoints(vectorOptionsDto, dto.DisplayLine, dto.TrackedLine, dto.ReferenceLine);
            StartVectorPoint = ends.Item1;
            EndVectorPoint = ends.Item2;

            // The minimum-width world line becomes the highlighted camera line; it is cleared when
            // it cannot be projected to the image.
            var proWidthLine = TryConvertWorldLineToImage(dto.MinWidthLine);
            ProminentWidthLine = proWidthLine.HasValue
                ? new CameraLine(proWidthLine.Value.Pt0, proWidthLine.Value.Pt1)
                : null;

            UpdateWidthLines(dto.DisplayWidthLines);
            // Intentionally not tracking detection range lines (useless any more towards quality)
            DetectionRangeLines = Array.Empty<CameraLine>();
            // One displacement vector per width line; all three lists must have WidthLineCount
            // entries.
            UpdateWidthLineVectors(dto.DisplayWidthLines, dto.TrackedWidthLines, dto.ReferenceWidthLines,
                vectorOptionsDto);

            // The name shows the tracked minimum width; when dto.MinWidth has no value the width
            // part of the name is left empty.
            UpdateReferenceProbeName(WidthValueType.Minimum, (decimal?) dto.MinWidth.Value);
        }

        private void UpdateWidthLines(
            IReadOnlyList<Line3D?> dtoWidthLines)
        {
            if (dtoWidthLines == null) throw new ArgumentNullException(nameof(dtoWidthLines));
            // The DTO must have exactly one entry per current width line, since WidthLines and the
            // cache are indexed directly.
            if (dtoWidthLines.Count != WidthLineCount)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoWidthLines.Count} width lines.");

            // This is re-implementation to UpdateVectors() which only updates camera vectors (drawing) but not world vectors (cache).
            for (var i = 0; i < dtoWidthLines.Count; i++)
            {
                var dtoWidthLine = dtoWidthLines[i];
                var cameraWidthLine = TryConvertWorldLineToImage(dtoWidthLine);

                // Each end point is built from both the newly projected point and the previous
                // camera and world points, so the mapping state of a point is decided from old and
                // new data together.
                var startPoint = GetCameraPointWithPreservedMappingResult(cameraWidthLine?.Pt0, dtoWidthLine?.Pt0, WidthLines[i].StartPoint, _worldWidthLines[i]?.Pt0);
                var endPoint = GetCameraPointWithPreservedMappingResult(cameraWidthLine?.Pt1, dtoWidthLine?.Pt1, WidthLines[i].EndPoint, _worldWidthLines[i]?.Pt1);

                WidthLines[i] = new CameraLine(startPoint, endPoint);
                // Entries stored here, including null ones, replace the cache; non-null entries
                // are not remapped later by GetWorldWidthLines.
                _worldWidthLines[i] = dtoWidthLine;
            }

            OnPropertyChanged(nameof(WidthLines));
        }

        private void UpdateDetectionRangeLines()
        {
            if (!EdgeDetection.IsDetectionRangeShown)
            {
                DetectionRangeLines = Array.Empty<CameraLine>();
                return;
            }

            // The array is reused when the count still matches; otherwise a new one sized to
            // WidthLines is allocated.
            var result = DetectionRangeLines.Count != WidthLines.Count
                ? new CameraLine[WidthLines.Count]
                : DetectionRangeLines;

            for (var i = 0; i < WidthLines.Count; i++)
            {
                var widthLine = WidthLines[i];
                var rangeLine =
                    _transLineDetector.GetDetectionRangeLine((widthLine.StartPoint, widthLine.EndPoint));
                result[i] = new CameraLine(rangeLine.Item1, rangeLine.Item2);
            }

            // Reassigning, even the same instance, raises PropertyChanged so the view redraws the
            // refilled ranges.
            DetectionRangeLines = result;
        }

        private void UpdateWidthLineVectors(
            IReadOnlyList<Line3D?> dtoDisplayWidthLines,
            IReadOnlyList<Line3D?> dtoTrackedWidthLines,
            IReadOnlyList<Line3D?> dtoReferenceWidthLines,
            MethodVectorOptionsDto vectorOptionsDto)
        {
            if (dtoDisplayWidthLines == null) throw new ArgumentNullException(nameof(dtoDisplayWidthLines));
            if (dtoTrackedWidthLines == null) throw new ArgumentNullException(nameof(dtoTrackedWidthLines));
            if (dtoReferenceWidthLines == null) throw new ArgumentNullException(nameof(dtoReferenceWidthLines));
            if (vectorOptionsDto == null) throw new ArgumentNullException(nameof(vectorOptionsDto));
            if (dtoDisplayWidthLines.Count != WidthLineCount)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoDisplayWidthLines.Count} width lines.");
            if (dtoTrackedWidthLines.Count != WidthLineCount)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoTrackedWidthLines.Count} width lines.");
            if (dtoReferenceWidthLines.Count != WidthLineCount)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoReferenceWidthLines.Count} width lines.");

            // Reuses the existing arrays when their size still matches WidthLineCount; otherwise
            // it allocates new ones.
            var startVectorPoints = WidthLineStartVectorPoints.Count != WidthLineCount
                ? new CameraPointPx?[WidthLineCount]
                : WidthLineStartVectorPoints;
            var endVectorPoints = WidthLineEndVectorPoints.Count != WidthLineCount
                ? new CameraPointPx?[WidthLineCount]
                : WidthLineEndVectorPoints;

            for (var i = 0; i < WidthLineCount; i++)
            {
                var vector = GetDisplacementVectorEndPoints(vectorOptionsDto, dtoDisplayWidthLines[i],
                    dtoTrackedWidthLines[i], dtoReferenceWidthLines[i]);

                var vectorPoint0 =
                    vector.Item1;
                var vectorPoint1 =
                    vector.Item2;

                startVectorPoints[i] = vectorPoint0;
                endVectorPoints[i] = vectorPoint1;
            }

            WidthLineStartVectorPoints = startVectorPoints;
            WidthLineEndVectorPoints = endVectorPoints;
        }

        private void DivideLineUniformly()
        {
            var widthCorrectionFactor = SpecimenDiameter.HasValue ? _valueConverterService.GetWidthCorrectionFactor(SpecimenDiameter.Value) : 1.0;
            var worldLine = GetWorldLine();
            // Receives the cache by ref so the layout helper can rebuild it for the current count,
            // end-point setting and base line.
            this.DivideLineWorldUniform((double) UniformWidth * widthCorrectionFactor, WidthLineCount, _layoutService,
                worldLine, AreWidthLinesOverEndPoints, ref _worldWidthLines);
            OnPropertyChanged(nameof(WidthLines));
            UpdateDetectionRangeLines();

            // The lines were just laid out at the uniform width, so the average is set to it
            // directly and AreWidthLinesDifferent becomes false.
            AverageWidth = UniformWidth;
            UpdateReferenceProbeName(WidthValueType.Uniform, UniformWidth);
        }

        private Line3D?[] GetWorldWidthLines(bool allowCoordinateMapping)
        {
            // Without mapping the cache is returned as it is, and null entries stay null.
            if (!allowCoordinateMapping) return _worldWidthLines;
            var anyLineUpdated = false;
            // Each iteration writes only its own slot; GetWorldWidthLines passes parallelize false
            // because the lines themselves already run in parallel here.
            Parallel.For(0, _worldWidthLines.Length, i =>
            {
                if (_worldWidthLines[i] != null) return;

                UpdateCachedWidthLine(i, false);
                anyLineUpdated = true;
            });

            // Mapping may have rewritten camera points in WidthLines, so the view is notified once
            // after the loop.
            if (anyLineUpdated) OnPropertyChanged(nameof(WidthLines));
            return _worldWidthLines;
        }

        private void UpdateCachedWidthLine(int widthLineIndex, bool parallelize)
        {
            if (widthLineIndex < 0 || widthLineIndex >= WidthLines.Count)
                throw new ArgumentOutOfRangeException(nameof(widthLineIndex));

            var cameraWidthLine = WidthLines[widthLineIndex];
            var startPoint = cameraWidthLine.StartPoint;
            var endPoint = cameraWidthLine.EndPoint;

            Point3D? worldStartPt = null;
            Point3D? worldEndPt = null;
            // Maps the two ends concurrently for a single-line update; the sequential path is used
            // when the caller already iterates lines in parallel.
            if (parallelize)
            {
                Parallel.Invoke(
                    () => worldStartPt = GetCachedPoint(CoordinatesMapper, ref startPoint, true),
                    () => worldEndPt = GetCachedPoint(CoordinatesMapper, ref endPoint, true));
            }
            else
            {
                worldStartPt = GetCachedPoint(CoordinatesMapper, ref startPoint, true);
                worldEndPt = GetCachedPoint(CoordinatesMapper, ref endPoint, true);
            }

            // The cache entry is set only when both ends map; if either end fails, it becomes
            // null.
            _worldWidthLines[widthLineIndex] = worldStartPt.HasValue && worldEndPt.HasValue
                ? new Line3D(worldStartPt.Value, worldEndPt.Value)
                : null;

            // startPoint and endPoint (preserving mapping result like WillFail/CannotMap) are preserved in this assignment, but the world coordinates are now known. However, deliberately NOT updating Line3D as such does not update vector shown. Vectors are updated by view model update code which doesn't happen and ensures consistency.
            WidthLines[widthLineIndex] = new CameraLine(startPoint, endPoint);
        }

        public ReferenceTransLineProbeDto? TryCreateReferenceDto(bool allowCoordinateMapping)
        {
            // Mapping-enabled callers first refresh the world cache; without mapping, only world
            // data already cached is used.
            if (allowCoordinateMapping) UpdateWorldCacheIfRequired();
            var worldLine = GetWorldLine();
            // No reference DTO can be built without a world axial line.
            if (worldLine == null) return null;
            // Entries may be null for width lines that have no world mapping.
            var worldWidthLines = GetWorldWidthLines(allowCoordinateMapping);

            var computedValueTypes = ComputedItems
                .Where(o => o.IsSelected)
                .Select(o => o.ValueType).ToList();
            var computationOptions = PrimaryComputationOptions.CreateDto();
            var edgeDetectionOptions = EdgeDetection.GetDto();
            var tensileTrackerOptions = TensileTrackerOptions.GetDto();
            var probeOptions = ProbeDetectionOptions.CreateDto();
            var dto = new ReferenceTransLineProbeDto(Id, computedValueTypes, computationOptions,
                edgeDetectionOptions, tensileTrackerOptions, probeOptions)
            {
                Alias = Alias != Id ? Alias : null,
                L0 = L0,
                ApiTotalLengthOffset = ApiTotalLengthOffset,
                Line = worldLine.Value,
                WidthLines = worldWidthLines,
                TransComputationOptions = TransComputationOptions?.CreateDto(),
                UniformWidth = UniformWidth,
                IsWidthMaintained = IsWidthMaintained,
                IsAxialLineTracked = IsAxialLineTracked,
                AreWidthLinesOverEndPoints = AreWidthLinesOverEndPoints,
                AdvancedValueLowerStrainThresholdPercent = AdvancedValueLowerStrainThresholdPercent,
                AdvancedValueUpperStrainThresholdPercent = AdvancedValueUpperStrainThresholdPercent,
                AdvancedValueSmoothingWindowSize = AdvancedValueSmoothingWindowSize,
                PrecisionValuePolynomialDegree = PrecisionValuePolynomialDegree,
                PrecisionValueNumberOfPoints = !PrecisionValueAutomaticNumberOfPoints
                    ? PrecisionValueNumberOfPoints
                    : null,
                PrecisionValueSkipMissingAndBoundaryPoints = PrecisionValueSkipMissingAndBoundaryPoints,
                AverageUntilAbsStrainPercentReached = AverageUntilAbsStrainThresholdPercent
                    ? AbsStrainThresholdPercent
                    : null,
                AlignDetectedEdges = EdgeDetection.AreEdgesAligned,
                AlignAxialLine = EdgeDetection.AlignAxialLine,
                TensileTrackerOptions = TensileTrackerOptions.GetDto(),
            };
            return dto;
        }

        public override ReferenceProbeDto? TryCreateGenericReferenceDto(bool allowCoordinateMapping) =>
            TryCreateReferenceDto(allowCoordinateMapping);

        private void EdgeDetectionOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change in range visibility matters here; other edge-detection option changes
            // are ignored.
            if (e.PropertyName != nameof(EdgeDetectionOptionsViewModel.IsDetectionRangeShown)) return;
            UpdateDetectionRangeLines();
            RaiseVisualPropertyChanged();
        }

        private void TransComputationOptionsOnPropertyChanged(object? sender,
            System.ComponentModel.PropertyChangedEventArgs args)
        {
            // When the template is hidden both template properties report 0, so size changes need
            // no refresh.
            if (HideTemplate) return; // Not used

            switch (args.PropertyName)
            {
                case nameof(TransComputationOptions.TemplateWidthPx):
                    OnPropertyChanged(nameof(WidthLineTemplateWidth));
                    RaiseVisualPropertyChanged();
                    break;
                case nameof(TransComputationOptions.TemplateHeightPx):
                    OnPropertyChanged(nameof(WidthLineTemplateHeight));
                    RaiseVisualPropertyChanged();
                    break;
            }
        }
    }
}
