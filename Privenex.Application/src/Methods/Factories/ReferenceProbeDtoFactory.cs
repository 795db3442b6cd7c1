/*
 * Builds pre-filled reference probe DTOs for a requested probe type. Create<T> matches T exactly
 * against the known DTO types and calls the private helper for that type. Each helper follows the
 * same steps: it gets an id from the id generator using a two-letter prefix, gathers result types
 * and option objects from the options factory, and sets fixed starting values in an object
 * initializer. The is3D flag changes only the point, transverse-line and crack probes. A
 * StressTally licence check changes only the DIC-area and net probes. The factory keeps no state
 * of its own between calls beyond the three injected services.
 */
using System;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.Settings.Dtos;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using Sentinel.Licensing;
using Utils.Common.Extensions;


namespace Privenex.Application.Methods.Factories
{
    /// <summary>
    /// Reference probe dto factory implementation.
    /// </summary>
    public partial class ReferenceProbeDtoFactory : IReferenceProbeDtoFactory
    {
        /// <summary>
        /// Every helper calls CreateDefault on this factory separately for its required options,
        /// and some also request detection, tracker or circle options from it.
        /// </summary>
        private readonly IComputationOptionsFactory _optionsFactory;
        private readonly IProbeIdGeneratorService _probeIdGeneratorService;
        /// <summary>
        /// Queried once at the start of every Create call and again inside CreateNetProbe, so a net
        /// probe triggers two licence lookups.
        /// </summary>
        private readonly ILicenseManager _licenseManager;


        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="optionsFactory">Computation options factory.</param>
        /// <param name="probeIdGeneratorService">Reference probe id generator service.</param>
        /// <param name="licenseManager">License manager.</param>
        public ReferenceProbeDtoFactory(IComputationOptionsFactory optionsFactory, 
            IProbeIdGeneratorService probeIdGeneratorService, ILicenseManager licenseManager)
        {
            // A null dependency fails here, at construction, so the helpers can use all three
            // fields without null checks.
            _optionsFactory = optionsFactory ?? throw new ArgumentNullException(nameof(optionsFactory));
            _probeIdGeneratorService = probeIdGeneratorService ?? throw new ArgumentNullException(nameof(probeIdGeneratorService));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        /// <inheritdoc />
        public T Create<T>(bool is3D) where T : ReferenceProbeDto
        {
            // The licence is checked for every requested type, but only the DIC-area branch reads
            // this flag. It is true when StressTally is not available.
            var limitedFeatures = !_licenseManager.IsFeatureAvailable(Feature.StressTally);
            // The switch compares Type objects for equality rather than using pattern matching.
            // The double cast through object is needed because the helpers return the base
            // ReferenceProbeDto, not T.
            var type = typeof(T);

            // Each branch matches T exactly, so a subclass of a listed dto type, or any type
            // without a branch such as ReferenceValsaBexoolProbeDto when its factory method is
            // absent, reaches the discard and throws ArgumentOutOfRangeException.
            return type switch
            {
                _ when type == typeof(ReferencePointProbeDto) => (T)(object)CreatePointProbe(is3D),
                _ when type == typeof(ReferenceAnchorPointProbeDto) => (T)(object)CreateAnchorPointProbe(),
                _ when type == typeof(ReferenceLineProbeDto) => (T)(object)CreateLineProbe(),
                _ when type == typeof(ReferenceExtremeLineProbeDto) => (T)(object)CreateExtremeLine(),
                _ when type == typeof(ReferenceTransLineProbeDto) => (T)(object)CreateTransLine(is3D),
                _ when type == typeof(ReferenceBendLineProbeDto) => (T)(object)CreateBendLineProbe(),
                _ when type == typeof(ReferenceTorsionLineProbeDto) => (T)(object)CreateTorsionLineProbe(),
                _ when type == typeof(ReferenceDicAreaProbeDto) => (T)(object)CreateDicAreaProbe(limitedFeatures),
                _ when type == typeof(ReferenceCrackProbeDto) => (T)(object)CreateCrackProbe(is3D),
                _ when type == typeof(ReferenceRodLineProbeDto) => (T)(object)CreateRodLineProbe(),
                _ when type == typeof(ReferenceNetProbeDto) => (T)(object)CreateNetProbe(),
                _ when type == typeof(ReferenceRosetteProbeDto) => (T)(object)CreateRosetteProbe(),
                _ when type == typeof(ReferenceValsaBexoolProbeDto) => (T)(object)CreateValsaBexoolProbe(),
                _  => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// A point probe gets exactly one result type, and is3D decides which one. For example,
        /// is3D = true gives [PositionDeltaXYZ] and false gives [PositionDeltaXY].
        /// </summary>
        private ReferenceProbeDto CreatePointProbe(bool is3D)
        {
            var id = _probeIdGeneratorService.CreateId("Pt");
            
            var resultTypes = new[] { is3D ? ComputedValueTypeDto.PositionDeltaXYZ : ComputedValueTypeDto.PositionDeltaXY };
            var requiredOptions = _optionsFactory.CreateDefault();

            return new ReferencePointProbeDto(id, resultTypes, requiredOptions);
        }

        /// <summary>
        /// An anchor point computes no values: its result array is empty. It starts with a
        /// multiplier of 1, partial-perspective motion removal and point-disparity evaluation.
        /// </summary>
        private ReferenceProbeDto CreateAnchorPointProbe()
        {
            var id = _probeIdGeneratorService.CreateId("AP");

            var resultTypes = Array.Empty<ComputedValueTypeDto>();
            var requiredOptions = _optionsFactory.CreateDefault();

            var dto = new ReferenceAnchorPointProbeDto(id, resultTypes, requiredOptions)
            {
                Multiplier = 1,
                Mode = MotionRemovalModeDto.PartialPerspective,
                Method = EvaluationMethodDto.PointDisparity
            };

            return dto;
        }

        private ReferenceProbeDto CreateLineProbe()
        {
            var id = _probeIdGeneratorService.CreateId("Ln");

            var resultTypes = new[] { ComputedValueTypeDto.Length };
            var requiredOptions = _optionsFactory.CreateDefault();
            // Line, transverse-line, bend and torsion probes take probe detection options.
            // Extreme-line, crack and rod probes take specimen AI detection options instead.
            var detectionOptions = _optionsFactory.CreateProbeDetectionOptionsDefault();

            var dto = new ReferenceLineProbeDto(id, resultTypes, requiredOptions, detectionOptions)
            {
                L0 = 20m,
            };

            return dto;
        }

        private ReferenceProbeDto CreateExtremeLine()
        {
            var id = _probeIdGeneratorService.CreateId("EL");
            var resultTypes = new[] { ComputedValueTypeDto.Length };
            var requiredOptions = _optionsFactory.CreateDefault();
            // Unlike the detection options, the tensile tracker options are not a constructor
            // argument. They are attached through the initializer below.
            var tensileTrackerOptions = _optionsFactory.CreateForTensileTracker();
            var detectionOptions = _optionsFactory.CreateSpecimenAiDetectionOptionsDefault();

            // Starts with a 20-unit gauge length split into 5 segments, a custom map range of -10
            // to 10, and averaging until the absolute strain reaches 1 percent.
            var dto = new ReferenceExtremeLineProbeDto(id, resultTypes, requiredOptions, detectionOptions)
            {
                L0 = 20m,
                L0SegmentCount = 5,
                TensileTrackerOptions = tensileTrackerOptions,
                ScaleType = MapScaleRangeTypeDto.Custom,
                CustomMaxMapValue = 10,
                CustomMinMapValue = -10,
                AverageUntilAbsStrainPercentReached = 1.0m,

            };

            return dto;
        }

        /// <summary>
        /// A transverse line reports both length and average width, so it needs more option objects
        /// than any other helper here.
        /// </summary>
        private ReferenceProbeDto CreateTransLine(bool is3D)
        {
            var id = _probeIdGeneratorService.CreateId("TL");

            var resultTypes = new []
            {
                ComputedValueTypeDto.Length, ComputedValueTypeDto.AverageWidth
            };

            var requiredOptions = _optionsFactory.CreateDefault();

            // In 3D the transverse computation options are a second CreateDefault result rather
            // than the transversal preset.
            var transverseOptions = is3D ? _optionsFactory.CreateDefault() : _optionsFactory.CreateTransversal();

            // Edge options come from mapping a freshly constructed domain EdgeDetectionOptions
            // with the flag set to true. The crack probe passes false to the same mapper.
            var edgeDetectionOptions =  OptionsAssembler.MapEdgeDetectorOptionsToDto(new Domain.Probes.Reference.Common.EdgeDetectionOptions(), true);

            var tensileTrackerOptions = _optionsFactory.CreateForTensileTracker();
            var detectionOptions = _optionsFactory.CreateProbeDetectionOptionsDefault();

            // The width correction is set on the mapped DTO before the probe is constructed, so a
            // 3D probe is created already holding 0.9 instead of the mapped default.
            if (is3D)
                edgeDetectionOptions.WidthCorrectionFactor = 0.9;

            // WidthLines starts as an array of ten null entries, which reserves slots but contains
            // no lines yet. The advanced-value thresholds span 0.05 to 0.2 percent strain.
            var dto = new ReferenceTransLineProbeDto(id, resultTypes, requiredOptions, edgeDetectionOptions, tensileTrackerOptions, detectionOptions)
            {
                L0 = 20m,
                WidthLines = new Line3D?[10],
                TransComputationOptions = transverseOptions,
                AlignDetectedEdges = true,
                IsAxialLineTracked = true,
                UniformWidth = 20,
                AdvancedValueLowerStrainThresholdPercent = 0.05m,
                AdvancedValueUpperStrainThresholdPercent = 0.2m,
                AdvancedValueSmoothingWindowSize = 100,
                PrecisionValuePolynomialDegree = 4,
                PrecisionValueNumberOfPoints = 11,
                AverageUntilAbsStrainPercentReached = 1.0m
            };

            return dto;
        }

        private ReferenceProbeDto CreateBendLineProbe()
        {
            var id = _probeIdGeneratorService.CreateId("BL");

            var resultTypes = new[]
            {
                ComputedValueTypeDto.Length, ComputedValueTypeDto.BendAngle
            };
            
            var requiredOptions = _optionsFactory.CreateDefault();
            var detectionOptions = _optionsFactory.CreateProbeDetectionOptionsDefault();

            // InnerPoints likewise starts as ten null entries. Segments are coloured by strain on
            // a custom -10 to 10 scale, and the computation method is a smooth curve.
            var dto = new ReferenceBendLineProbeDto(id, resultTypes, requiredOptions, detectionOptions)
            {
                L0 = 20m,
                InnerPoints = new Point3D?[10],
                SegmentValueType = ColoredSegmentValueTypeDto.Strain,
                ScaleType = MapScaleRangeTypeDto.Custom,
                CustomMaxMapValue = 10,
                CustomMinMapValue = -10,
                MaxRadius = 10000,
                ComputationMethod = BendLineComputationMethodDto.SmoothCurve
            };

            return dto;
        }

        private ReferenceProbeDto CreateTorsionLineProbe()
        {
            var id = _probeIdGeneratorService.CreateId("QL");

            var resultTypes = new[]
            {
                ComputedValueTypeDto.Length, ComputedValueTypeDto.TwistDegrees
            };

            var requiredOptions = _optionsFactory.CreateDefault();
            // The torsion probe uses the same true-flag edge mapping as the transverse line, but
            // applies no 3D width correction.
            var requiredEdgeOptions = OptionsAssembler.MapEdgeDetectorOptionsToDto(new Domain.Probes.Reference.Common.EdgeDetectionOptions(), true);
            var detectionOptions = _optionsFactory.CreateProbeDetectionOptionsDefault();

            // It starts with no inner points, a zero start offset, and a circular sample diameter
            // equal to the 20-unit gauge length.
            var dto = new ReferenceTorsionLineProbeDto(id, resultTypes, requiredOptions, requiredEdgeOptions, detectionOptions)
            {
                L0 = 20m,
                CircularSampleDiameter = 20m,
                InnerPointCount = 0,
                StartOffset = 0m,
            };

            return dto;
        }

        private ReferenceProbeDto CreateDicAreaProbe(bool strainValuesSupported)
        {
            var id = _probeIdGeneratorService.CreateId("DA");

            // When strainValuesSupported is true the probe reports strain and true strain and maps
            // E1Percent. When it is false the probe reports strain only and maps DeltaXY.
            var resultTypes = strainValuesSupported ? new []
            {
                ComputedValueTypeDto.StrainPercent, ComputedValueTypeDto.TrueStrainPercent
            } : new [] { ComputedValueTypeDto.StrainPercent };
            
            var requiredOptions = _optionsFactory.CreateDefault();
            // The default colour scale comes back as a pair. Its type is converted to the DTO enum
            // with ConvertTo, and its contour line count becomes DiscreteColorScaleSteps.
            var colorScaleOptions = _optionsFactory.CreateDicAreaColorScaleDefault();

            // Mesh defaults include roughly 30 points, 7 averaging points, a 37-pixel
            // detected-point spacing, 36 points on the main ellipse and 12 on each hole ellipse.
            var dto = new ReferenceDicAreaProbeDto(id, resultTypes, requiredOptions)
            {
                ApproximatePointCount = 30,
                AreaMeshType = DicAreaMeshTypeDto.InnerRegularEquilateralTriangles,
                AveragingPointCount = 7,
                ClusteringFactor = 2.0,
                CustomMaxMapValue = 10.0,
                CustomMinMapValue = -10.0,
                DetectedPointSpacingPx = 37,
                DetectionMode = DicAreaMeshDetectionModeDto.SinglePolygonWithInnerPoints,
                MainEllipsePointCount = 36,
                HoleEllipsePointCount = 12,
                MapScaleRangeType = MapScaleRangeTypeDto.Custom,
                MapValueType = strainValuesSupported ? DicMapValueTypeDto.E1Percent : DicMapValueTypeDto.DeltaXY,
                PatternQuality = 1.4,
                TensorType = TensorTypeDto.LagrangianFiniteStrain,
                ColorScaleType = colorScaleOptions.dicAreaColorScaleType.ConvertTo<DicAreaColorScaleTypeDto>(),
                DiscreteColorScaleSteps = colorScaleOptions.contourLinesCount,
            };

            return dto;
        }

        private ReferenceProbeDto CreateCrackProbe(bool is3D)
        {
            var id = _probeIdGeneratorService.CreateId("Cr");

            var resultTypes = new[]
            {
                ComputedValueTypeDto.MaxWidth
            };

            var requiredOptions = _optionsFactory.CreateDefault();
            // Passing false here is the only difference from the edge mapping used by the
            // transverse-line and torsion probes.
            var edgeDetectionOptions =  OptionsAssembler.MapEdgeDetectorOptionsToDto(new Domain.Probes.Reference.Common.EdgeDetectionOptions(), false);
            var specimenAiDetectionOptions = _optionsFactory.CreateSpecimenAiDetectionOptionsDefault();

            // As with the transverse line, 3D crack probes get a width correction of 0.9, applied
            // before construction.
            if (is3D)
                edgeDetectionOptions.WidthCorrectionFactor = 0.9;

            // The start and end crack thresholds are equal: 0.25 percent strain and 0.1 absolute
            // extension. Axial, crack and width lines are all shown.
            var dto = new ReferenceCrackProbeDto(id, resultTypes, requiredOptions, edgeDetectionOptions, specimenAiDetectionOptions)
            {
                LineCount = 10,
                UniformWidth = 20m,
                CrackStrainStartThresholdPercent = 0.25m,
                CrackStrainEndThresholdPercent = 0.25m,
                CrackAbsoluteExtensionStartThreshold = 0.1m,
                CrackAbsoluteExtensionEndThreshold = 0.1m,
                InterpolationDegree = 1,
                ShowAxialLine = true,
                ShowCrackLine = true,
                ShowWidthLines = true,
            };

            return dto;
        }


        private ReferenceProbeDto CreateRodLineProbe()
        {
            var id = _probeIdGeneratorService.CreateId("RL");

            var resultTypes = new[]
            {
                ComputedValueTypeDto.Length
            };

            var requiredOptions = _optionsFactory.CreateDefault();
            var detectionOptions = _optionsFactory.CreateSpecimenAiDetectionOptionsDefault();

            // Shares the extreme line's 20-unit gauge length with 5 segments, and adds a velocity
            // threshold of 1 pixel per frame and a 2 percent linear strain threshold.
            var dto = new ReferenceRodLineProbeDto(id, resultTypes, requiredOptions, detectionOptions)
            {
                L0 = 20,
                L0SegmentCount = 5,
                VelocityThresholdPxPerFrame = 1,
                LinearStrainThresholdPercent = 2.0m,
                ScaleType = MapScaleRangeTypeDto.Custom,
                CustomMaxMapValue = 10,
                CustomMinMapValue = -10
            };

            return dto;
        }

        private ReferenceProbeDto CreateNetProbe()
        {
            var id = _probeIdGeneratorService.CreateId("NP");

            // This helper checks the licence itself, not through the flag computed in Create. An
            // available StressTally gives MeshHoleArea, and otherwise the probe reports
            // SurfaceArea.
            var resultTypes = _licenseManager.IsFeatureAvailable(Feature.StressTally) ? new[]
            {
                ComputedValueTypeDto.MeshHoleArea
            } : new []
            {
                ComputedValueTypeDto.SurfaceArea
            };
            
            var requiredOptions = _optionsFactory.CreateDefault();

            var dto = new ReferenceNetProbeDto(id, resultTypes, requiredOptions)
            {
                ScaleType = MapScaleRangeTypeDto.Custom,
                CustomMaxMapValue = 10,
                CustomMinMapValue = -10
            };

            return dto;
        }

        private ReferenceProbeDto CreateRosetteProbe()
        {
            var id = _probeIdGeneratorService.CreateId("RP");

            var resultTypes = new [] { ComputedValueTypeDto.RosetteDirectionalStrain };
            var options = _optionsFactory.CreateDefault();
            // The rosette is the only probe that takes circle detection options. It starts with a
            // radius of 10, 12 radials and 10 rings with a gradient of 2.
            var circleDetectionOptions = _optionsFactory.CreateCircleDetectionOptionsDefault();

            var dto = new ReferenceRosetteProbeDto(id, resultTypes, options, circleDetectionOptions)
            {
                RosetteRadius = 10,
                RadialsCount = 12,
                RingCount = 10,
                RingGradient = 2
            };

            return dto;
        }

        private ReferenceProbeDto CreateValsaBexoolProbe()
        {
            // Only id, an empty result array and default options are supplied; no other properties
            // are set.
            var id = _probeIdGeneratorService.CreateId("VB");

            // A bridge tool probe reports no values of its own; its control points are placed by the user.
            var resultTypes = Array.Empty<ComputedValueTypeDto>();
            var requiredOptions = _optionsFactory.CreateDefault();

            return new ReferenceValsaBexoolProbeDto(id, resultTypes, requiredOptions);
        }
    }
}
