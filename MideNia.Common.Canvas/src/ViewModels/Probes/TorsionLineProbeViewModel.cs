/*
 * View model for a torsion line probe drawn on the camera image. It extends the line probe with a
 * sample diameter, two edge detection lines beside the centre line, and a row of inner divider
 * points spread evenly along the world line. Changes to the diameter, the divider count or the
 * line position rerun the edge line and divider steps. Reference data sets the line and clears
 * tracked results; tracked data fills twist and distance labels and displacement vectors.
 * TryCreateReferenceDto turns the current state back into a reference DTO. InnerPoints and the
 * world-point cache are read by the same index and must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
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
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Common.DataTypes.Geometry;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels.Extensions;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    /// <summary>
    /// Adds to the base line probe a torsion layout: edge lines at the sample boundary, uniform
    /// inner dividers, and one twist label per divider.
    /// </summary>
    public class TorsionLineProbeViewModel : LineProbeViewModel, ITorsionLineMarkerViewModel, IComputedProbeViewModel<ReferenceTorsionLineProbeDto, TrackedTorsionLineProbeDto>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(TorsionLineProbeViewModel));
        private readonly ISampleEdgeDetectionService _sampleEdgeDetector;
        private readonly ITorsionLineLayoutService _layoutService;
        private readonly IMethodValueConverterService _valueConverterService;

        /// <summary>
        /// Kept as decimal for binding; it is cast to double for edge detection and scaled by the
        /// width correction factor for the edge lines.
        /// </summary>
        private decimal _sampleDiameter;
        /// <summary>
        /// Starts at zero, so the constructor's first division runs with no dividers until a count
        /// is set.
        /// </summary>
        private int _numberOfDividers;

        // cached inner points in coordinates of virtual world 3D
        private readonly List<Point3D?> _worldInnerPoints = new List<Point3D?>();

        /// <summary>
        /// Replaced by a new array of NumberOfDividers null entries on each division, then filled
        /// when tracked data arrives.
        /// </summary>
        private string[] _innerLabels = Array.Empty<string>();
        private decimal _startOffset;
        private string _info;
        /// <summary>
        /// An empty line has null endpoints, so IsSampleOutOfImage reports true until edge lines
        /// are computed.
        /// </summary>
        private CameraLine _firstEdgeDetectionLine = new CameraLine();
        private CameraLine _secondEdgeDetectionLine = new CameraLine();

        public TorsionLineProbeViewModel(
            string id,
            decimal l0,
            IDialogService dialogService,
            IDisplayCoordinatesMapper mapper,
            IProbeInfoProvider probeInfoProvider,
            IShapeDetectionService shapeDetector,
            ISampleEdgeDetectionService sampleEdgeDetector,
            ITorsionLineLayoutService layoutService,
            IMethodValueConverterService valueConverterService,
            Sentinel.Licensing.ILicenseManager licenseManager,
            bool isApiDeviceRunning,
            PointComputationOptions computationOptions,
            CirclePairDetectionOptions circlePairDetectionOptions,
            SpecimenAiDetectionOptions specimenAiDetectionOptions)
            : base(
                ProbeTypeDto.TorsionLine, id, l0, dialogService, mapper, probeInfoProvider, shapeDetector, valueConverterService, 
                licenseManager, isApiDeviceRunning, computationOptions, circlePairDetectionOptions, specimenAiDetectionOptions)
        {
            _sampleEdgeDetector = sampleEdgeDetector ?? throw new ArgumentNullException(nameof(sampleEdgeDetector));
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            // No null check here; the same service is also passed to the base constructor.
            _valueConverterService = valueConverterService;
            // Alignment is turned off for this probe. The detect command can run only while input
            // is enabled, and ObservesProperty re-queries it whenever IsInputEnabled changes.
            EdgeDetection = new EdgeDetectionOptionsViewModel
            {
                IsEdgesAlignmentAvailable = false,
                TryToDetectEdgesCommand = new Prism.Commands.DelegateCommand(OnTryDetectAxis, () => IsInputEnabled)
                    .ObservesProperty(() => IsInputEnabled)
            };
            DivideLineUniformly();
            
        }

        /// <summary>
        /// Gets a value indicating whether any of the edge detection lines is not fully within the image.
        /// </summary>        
        public bool IsSampleOutOfImage
        {
            get
            {
                // A missing endpoint means that line could not be placed fully inside the image.
                bool isFirstLineOpen = FirstEdgeDetectionLine.StartPoint is null || FirstEdgeDetectionLine.EndPoint is null;
                bool isSecondLineOpen = SecondEdgeDetectionLine.StartPoint is null || SecondEdgeDetectionLine.EndPoint is null;
                return isFirstLineOpen || isSecondLineOpen;
            }
        }

        /// <summary>
        /// Gets or sets the user-supplied sample diameter.
        /// </summary>
        public decimal SampleDiameter
        {
            get => _sampleDiameter;
            set
            {
                // The equality guard stops edge lines from being recomputed and redrawn when the
                // value has not changed.
                if (_sampleDiameter == value)
                    return;
                _sampleDiameter = value;
                OnPropertyChanged();
                // Edge lines depend on the diameter, so they are rebuilt before the visual change
                // is raised.
                UpdateEdgeDetectionLines();
                RaiseVisualPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the distance from the end-point of the probe to the start-point of the inner point dividers.
        /// Basically it's a dimension from the card-edge to the start-point of the position of first inner point divider.
        /// <para>
        /// <see cref="StartOffset"/> and the inner points make up the full length of the probe.
        /// </para>
        /// </summary>        
        public decimal StartOffset
        {
            get => _startOffset;
            set
            {
                if (_startOffset == value)
                    return;
                _startOffset = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IEdgeDetectionViewModel.EdgeDetection"/>
        public EdgeDetectionOptionsViewModel EdgeDetection { get; }

        /// <summary>
        /// Represents the line used for the edge detection of the first edge of the specimen sample.
        /// Measured in camera coordinates in Pixels, and thus the data is immutable.
        /// </summary>
        public CameraLine FirstEdgeDetectionLine
        {
            get => _firstEdgeDetectionLine;
            private set
            {
                // Equals compares the line values, so setting an equal line raises no
                // notifications.
                if (Equals(_firstEdgeDetectionLine, value))
                    return;
                _firstEdgeDetectionLine = value;
                // IsSampleOutOfImage is derived from both lines, so it must be raised whenever
                // either one changes.
                OnPropertyChanged(nameof(IsSampleOutOfImage));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Represents the line used for the edge detection of the second edge of the specimen sample.
        /// Measured in camera coordinates in Pixels, and thus the data is immutable.
        /// </summary>
        public CameraLine SecondEdgeDetectionLine
        {
            get => _secondEdgeDetectionLine;
            private set
            {
                if (Equals(_secondEdgeDetectionLine, value))
                    return;
                _secondEdgeDetectionLine = value;
                OnPropertyChanged(nameof(IsSampleOutOfImage));
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// The most recent info about this probe.
        /// Usually »twist« angle + »distance«, but may be empty.
        /// </summary>
        public string Info
        {
            get => _info;
            private set
            {
                // Ordinal comparison, so any difference in characters counts as a change.
                if (string.Equals(_info, value, StringComparison.Ordinal))
                    return;
                _info = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="ITorsionLineMarkerViewModel.InnerPoints"/>        
        public IList<CameraPointPx?> InnerPoints { get; } = new List<CameraPointPx?>();

        /// <summary>
        /// Replaced as a whole list; the setter has no equality guard, so every assignment raises a
        /// change, even with the same instance.
        /// </summary>
        private IList<CameraPointPx?> _innerVectorPoints = Array.Empty<CameraPointPx?>();
        public IList<CameraPointPx?> InnerVectorPoints
        {
            get => _innerVectorPoints;
            private set
            {
                _innerVectorPoints = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="ITorsionLineMarkerViewModel.InnerLabels"/>
        public IReadOnlyList<string> InnerLabels => _innerLabels;

        /// <summary>
        /// The number of the dividers in the inner point dividing tool
        /// </summary>
        public int NumberOfDividers
        {
            get => _numberOfDividers;
            set
            {
                // A new count redistributes the dividers and tells listeners that the probe
                // parameters changed.
                if (value == _numberOfDividers) return;
                _numberOfDividers = value;
                OnPropertyChanged();
                DivideLineUniformly();
                PublishNotification(new ProbeParametersChanged(this));
            }
        }
        
        /// <summary>
        /// World distance from the line start to the first inner point, or null when it cannot be
        /// worked out.
        /// </summary>
        private double? _dividerWorldSpacing;
        public double? DividerWorldSpacing
        {
            get => _dividerWorldSpacing;
            private set
            {
                if (_dividerWorldSpacing == value)
                    return;
                _dividerWorldSpacing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runs sample centre detection around the current world line and moves both endpoints to
        /// the detected axis.
        /// </summary>
        private void OnTryDetectAxis()
        {
            try
            {
                var centerLine = GetWorldLine();
                if (centerLine is null)
                    return;

                // The wait cursor disables input for the duration of the call. That also disables
                // the detect command, so the call cannot start again while running.
                using (UiEnabler.CreateWaitCursor(disabled => IsInputEnabled = !disabled))
                    centerLine = _sampleEdgeDetector.DetectSampleCenter(
                        EdgeDetection.GetDto(), centerLine.Value, (double)SampleDiameter, CoordinatesMapper);

                if (centerLine is null)
                    return;

                // Each end is mapped to the image separately. An end that does not map keeps its
                // old position while the other one still moves.
                var start = CoordinatesMapper.WorldToSingleImage(centerLine.Value.Pt0);
                if (start is not null)
                    SetStartPointWithWorldPoint(start, centerLine.Value.Pt0, false);
                var end = CoordinatesMapper.WorldToSingleImage(centerLine.Value.Pt1);
                if (end is not null)
                    SetEndPointWithWorldPoint(end, centerLine.Value.Pt1, false);

                // Moving the endpoints makes the edge lines and dividers out of date, so they are
                // rebuilt before the change is published.
                UpdateLayout();

                PublishNotification(new ProbeParametersChanged(this));
            }
            catch (Exception e)
            {
                // Any failure is logged and shown in a dialog instead of reaching the command
                // caller.
                Log.DialogTaskException(e, DialogService, Strings.AxisDetectionFailed);
            }
        }

        protected override void UpdateLayout()
        {
            // Layout is rebuilt only while automatic changes are enabled, so a batch of updates
            // can hold this work back.
            if (!AreAutomaticChangesAndNotificationsEnabled)
                return;
            UpdateEdgeDetectionLines();
            DivideLineUniformly();
        }

        /// <summary>
        /// Sets the probe-specific configuration from the supplied reference <paramref name="dto"/>.
        /// </summary>        
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="InvalidOperationException"/>
        public void SetReferencePositionsFrom(ReferenceTorsionLineProbeDto dto, bool entireProbe)
        {
            // The DTO must belong to this probe; data with another id is rejected and not applied.
            if (dto is null)
                throw new ArgumentNullException(nameof(dto));
            if (dto.Id != Id)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

            // The base line is set first because the edge lines and the division below both read
            // it through GetWorldLine.
            SetBaseLinePositionAndVisibility(dto.Line, true);
            L0 = dto.L0;
            Alias = dto.Alias;

            // Drops the previous tracked results (info text, vectors and, via the division, the
            // labels) so that only reference state remains.
            Info = string.Empty;
            StartVectorPoint = default;
            EndVectorPoint = default;
            UpdateReferenceProbeName();
            UpdateEdgeDetectionLines();
            DivideLineUniformly();
            InnerVectorPoints = Array.Empty<CameraPointPx?>();
        }

        /// <summary>
        /// With mapping off, returns the cache as is, possibly with null entries. With mapping on,
        /// it first fills any missing entries.
        /// </summary>
        private IReadOnlyList<Point3D?> GetWorldInnerPoints(bool allowCoordinateMapping)
        {
            if (!allowCoordinateMapping)
                return _worldInnerPoints;

            var anyPointUpdated = false;
            // Each iteration writes only its own index in both lists, so the loop does not make
            // two iterations touch the same entry.
            Parallel.For(0, _worldInnerPoints.Count, i =>
            {
                if (_worldInnerPoints[i] is not null)
                    return;
                UpdateCachedInnerPoint(i);
                // Many iterations may set this at once, but they only ever set it to true, so the
                // final value is still correct.
                anyPointUpdated = true;
            });

            if (anyPointUpdated)
                OnPropertyChanged(nameof(InnerPoints));

            return _worldInnerPoints;
        }

        /// <summary>
        /// Maps one camera inner point to world coordinates, stores it in the cache, and writes
        /// back the camera point that GetCachedPoint may have changed through ref.
        /// </summary>
        private void UpdateCachedInnerPoint(int innerPointIndex)
        {
            if (innerPointIndex < 0 || innerPointIndex >= InnerPoints.Count)
                throw new ArgumentOutOfRangeException(nameof(innerPointIndex));

            var cameraPx = InnerPoints[innerPointIndex];
            // Reads the camera point by index, so InnerPoints must be at least as long as the
            // world cache.
            _worldInnerPoints[innerPointIndex] = GetCachedPoint(CoordinatesMapper, ref cameraPx, true);
            InnerPoints[innerPointIndex] = cameraPx;
        }

        /// <summary>
        /// Updates the tracked values from the supplied <paramref name="dto"/>.
        /// The raw vector endpoints are provided separately so they can reflect raw-vector display modes.
        /// </summary>
        public void UpdateTrackedPositionsFrom(TrackedTorsionLineProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
        {
            if (dto is null)
                throw new ArgumentNullException(nameof(dto));
            if (vectorOptionsDto is null)
                throw new ArgumentNullException(nameof(vectorOptionsDto));
            if (dto.Id != Id)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

            // The start twist is added to the name only when a positive start offset exists;
            // otherwise the alias alone is shown.
            Name = StartOffset > decimal.Zero
                ? $"{Alias} {FormatTwistAndDistancePointInfo(dto.StartTwistDegrees.Value, dto.StartDistanceToFixture.Value, LengthUnitName)}"
                : (Alias ?? "");
            Info = FormatTwistAndDistancePointInfo(dto.EndTwistDegrees.Value, dto.EndDistanceToFixture.Value, LengthUnitName);
            // One label per divider. The DTO's twist and distance lists must have at least as many
            // entries as there are labels.
            for (var k = 0; k < _innerLabels.Length; k++)
            {
                _innerLabels[k] = FormatTwistAndDistancePointInfo(
                    dto.InnerTwistsDegrees[k].Value, dto.InnerDistancesToFixture[k].Value, LengthUnitName);
            }
            OnPropertyChanged(nameof(InnerLabels));
            SetBaseLinePositionAndVisibility(dto.DisplayLine, false);
            (StartVectorPoint, EndVectorPoint) = GetDisplacementVectorEndPoints(vectorOptionsDto, dto.DisplayLine, dto.TrackedLine, dto.ReferenceLine);
            // Inner points are updated before the vectors. Both methods check the DTO counts
            // against NumberOfDividers and throw on a mismatch.
            UpdateInnerPoints(dto.DisplayInnerPoints);
            UpdateInnerPointVectors(dto.DisplayInnerPoints, dto.TrackedInnerPoints, dto.ReferenceInnerPoints, vectorOptionsDto);

            // Edge lines are cleared while showing tracked data, which makes IsSampleOutOfImage
            // true.
            FirstEdgeDetectionLine = new CameraLine();
            SecondEdgeDetectionLine = new CameraLine();
        }

        /// <summary>
        /// For twist 1.23456, distance 12.6 and unit "mm" this gives "1.2346° @ 13mm". A null twist
        /// gives an empty string, and a null distance leaves out the " @ …" part.
        /// </summary>
        private static string FormatTwistAndDistancePointInfo(double? twistDegrees, double? distanceToFixture, string lengthUnitName)
        {
            if (twistDegrees is null)
                return string.Empty;
            var builder = new StringBuilder();
            builder.Append($"{twistDegrees:F4}°");
            if (distanceToFixture is not null)
                builder.Append($" @ {distanceToFixture:F0}{lengthUnitName}");
            return builder.ToString();
        }

        private void UpdateEdgeDetectionLines()
        {
            // The diameter is scaled by a correction factor before layout; for example, a diameter
            // of 10 with a factor of 1.02 places the edge lines for a width of 10.2.
            var correction = _valueConverterService.GetWidthCorrectionFactor(SampleDiameter);
            var centerLine = GetWorldLine();
            (FirstEdgeDetectionLine, SecondEdgeDetectionLine) =
                this.GetEdgeDetectionLines(_layoutService, (double)SampleDiameter * correction, centerLine);
        }

        /// <summary>
        /// Maps each world inner point from the DTO to the image. A null DTO point clears the
        /// camera point and leaves the cached world point as it was.
        /// </summary>
        private void UpdateInnerPoints(IReadOnlyList<Point3D?> dtoInnerPoints)
        {
            if (dtoInnerPoints is null)
                throw new ArgumentNullException(nameof(dtoInnerPoints));
            if (dtoInnerPoints.Count != NumberOfDividers)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoInnerPoints.Count} inner points.");

            for (var k = 0; k < dtoInnerPoints.Count; k++)
            {
                var dtoPoint = dtoInnerPoints[k];
                if (dtoPoint is null)
                {
                    InnerPoints[k] = default;
                    continue;
                }

                var point = CoordinatesMapper.WorldToSingleImage(dtoPoint.Value);
                // Passes the previous camera and world values to the helper, which builds the new
                // camera point from them.
                InnerPoints[k] = GetCameraPointWithPreservedMappingResult(point, dtoPoint, InnerPoints[k], _worldInnerPoints[k]);
                _worldInnerPoints[k] = dtoInnerPoints[k];
            }
            OnPropertyChanged(nameof(InnerPoints));
        }

        /// <summary>
        /// Computes one displacement vector endpoint per divider from the display, tracked and
        /// reference inner points, under the given vector options.
        /// </summary>
        private void UpdateInnerPointVectors(IReadOnlyList<Point3D?> dtoDisplayInnerPoints, IReadOnlyList<Point3D?> dtoTrackedInnerPoints, IReadOnlyList<Point3D?> dtoReferenceInnerPoints, MethodVectorOptionsDto vectorOptionsDto)
        {
            if (dtoDisplayInnerPoints is null)
                throw new ArgumentNullException(nameof(dtoDisplayInnerPoints));
            if (dtoTrackedInnerPoints is null)
                throw new ArgumentNullException(nameof(dtoTrackedInnerPoints));
            if (dtoReferenceInnerPoints is null)
                throw new ArgumentNullException(nameof(dtoReferenceInnerPoints));
            if (vectorOptionsDto is null)
                throw new ArgumentNullException(nameof(vectorOptionsDto));
            if (dtoDisplayInnerPoints.Count != NumberOfDividers)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoDisplayInnerPoints.Count} inner points.");
            if (dtoTrackedInnerPoints.Count != NumberOfDividers)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoTrackedInnerPoints.Count} inner points.");
            if (dtoReferenceInnerPoints.Count != NumberOfDividers)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoReferenceInnerPoints.Count} inner points.");

            // The existing array is reused when its size still matches the divider count;
            // otherwise a new one is allocated.
            var innerVectorPoints = InnerVectorPoints.Count != NumberOfDividers
                ? new CameraPointPx?[NumberOfDividers]
                : InnerVectorPoints;

            for (var i = 0; i < NumberOfDividers; i++)
                innerVectorPoints[i] = GetDisplacementVectorEndPoint(vectorOptionsDto, dtoDisplayInnerPoints[i], dtoTrackedInnerPoints[i], dtoReferenceInnerPoints[i]);

            InnerVectorPoints = innerVectorPoints;
        }

        /// <summary>
        /// Returns the distance from the line's start point to the first inner point, for example
        /// 25 when the start is (0,0,0) and that point is (25,0,0). This call may fill missing
        /// world cache entries.
        /// </summary>
        private double? ComputeDividerSpacing()
        {
            if (InnerPoints.Count == 0)
                return default;
            var line = GetWorldLine();
            if (line is null)
                return default;
            var worldInnerPoints = GetWorldInnerPoints(true);
            var worldInnerPoint = worldInnerPoints[0];
            if (worldInnerPoint is null)
                return default;
            return worldInnerPoint.Value.DistanceTo(line.Value.Pt0);
        }

        /// <summary>
        /// The division rebuilds the world-point cache from the current world line. The later loops
        /// read InnerPoints and the cache by index up to NumberOfDividers.
        /// </summary>
        private void DivideLineUniformly()
        {
            var line = GetWorldLine();
            this.DivideLineWorldUniform(NumberOfDividers, _layoutService, line, _worldInnerPoints, 0d);
            OnPropertyChanged(nameof(InnerPoints));
            // Old labels are dropped because they belonged to the previous divider layout.
            _innerLabels = new string[NumberOfDividers];
            OnPropertyChanged(nameof(InnerLabels));
            // Spacing is recomputed only after the division, since it reads the new first inner
            // point.
            DividerWorldSpacing = ComputeDividerSpacing();
            RaiseVisualPropertyChanged();
        }

        /// <inheritdoc cref="ReferenceTorsionLineProbeDto"/>
        public ReferenceTorsionLineProbeDto TryCreateReferenceDto(bool allowCoordinateMapping)
        {
            // Lets the base class refresh its own world cache before the line is read.
            if (allowCoordinateMapping)
                UpdateWorldCacheIfRequired();

            var line = GetWorldLine();
            if (line is null)
                return null;

            var innerPoints = GetWorldInnerPoints(allowCoordinateMapping);
            if (innerPoints.Any(o => o == null))
                return null;

            // Only computed items the user has selected are saved.
            var computedValueTypesDto = ComputedItems.Where(o => o.IsSelected).Select(o => o.ValueType).ToList();
            var pointComputationOptionsDto = PrimaryComputationOptions.CreateDto();
            var edgeDetection = EdgeDetection.GetDto();
            var probeDetectionOptions = ProbeDetectionOptions.CreateDto();
            var probeDto = new ReferenceTorsionLineProbeDto(Id, computedValueTypesDto, pointComputationOptionsDto, edgeDetection, probeDetectionOptions)
            {
                Alias = Alias != Id ? Alias : null,
                L0 = L0,
                ApiTotalLengthOffset = ApiTotalLengthOffset,
                Line = line.Value,
                CircularSampleDiameter = SampleDiameter,
                InnerPointCount = NumberOfDividers,
                StartOffset = StartOffset
            };

            return probeDto;
        }

        /// <summary>
        /// Generic entry point; it returns the torsion-specific DTO as the base type.
        /// </summary>
        public override ReferenceProbeDto TryCreateGenericReferenceDto(bool allowCoordinateMapping)
        {
            return TryCreateReferenceDto(allowCoordinateMapping);
        }
    }
}
