/*
 * Reference probe definitions. An abstract base holds the id, an optional alias, computation
 * options and computed value types. Each concrete type stamps its ProbeTypeDto in its constructor
 * through the protected setter. Line, bend line, transversal and torsion probes chain through
 * ReferenceLineProbeDto, while extreme and rod line probes share a separate base. A derived
 * constructor runs after its base, so the most derived assignment of Type is the one that remains.
 */
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos
{
    /// <summary>
    /// Type is left at its default here and in the extreme line base. Each concrete subclass
    /// assigns it after chaining to its base.
    /// </summary>
    public abstract class ReferenceProbeDto
    {
        protected ReferenceProbeDto(string id, IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes, PointComputationOptionsDto computationOptions)
        {
            Id = id;
            ComputedValueTypes = computedValueTypes;
            ComputationOptions = computationOptions;
        }

        public ProbeTypeDto Type { get; protected set; }
        public string Id { get; set; }
        public string Alias { get; set; }
        /// <summary>
        /// Falls back to Id only when Alias is null. An empty alias is kept and shown as empty.
        /// </summary>
        public string DisplayName => Alias ?? Id;
        /// <summary>
        /// Stored as passed, with no null check, and not replaceable afterwards.
        /// </summary>
        public PointComputationOptionsDto ComputationOptions { get; }
        public IReadOnlyCollection<ComputedValueTypeDto> ComputedValueTypes { get; }
    }

    /// <summary>
    /// Point probe. Its constructor sets Type to Point, and the anchor point subclass overwrites
    /// that afterwards.
    /// </summary>
    public class ReferencePointProbeDto : ReferenceProbeDto
    {
        public ReferencePointProbeDto(string id, IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes, PointComputationOptionsDto computationOptions)
            : base(id, computedValueTypes, computationOptions)
        {
            Type = ProbeTypeDto.Point;
        }

        public Point3D Point { get; set; }
    }

    /// <summary>
    /// Anchor point probe. It stays a ReferencePointProbeDto for type checks, but its Type reads
    /// AnchorPoint because its constructor runs after the point constructor.
    /// </summary>
    public class ReferenceAnchorPointProbeDto : ReferencePointProbeDto
    {
        public ReferenceAnchorPointProbeDto(string id, IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes, PointComputationOptionsDto computationOptions)
            : base(id, computedValueTypes, computationOptions)
        {
            Type = ProbeTypeDto.AnchorPoint;
        }

        public double Multiplier { get; set; }
        public MotionRemovalModeDto Mode { get; set; }
        public EvaluationMethodDto Method { get; set; }
    }

    /// <summary>
    /// Line probe with L0, a length offset, a 3D line and detection options. Subclasses reuse this
    /// constructor and then set their own Type.
    /// </summary>
    public class ReferenceLineProbeDto : ReferenceProbeDto
    {
        public ReferenceLineProbeDto(string id, IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes, PointComputationOptionsDto computationOptions,
            ProbeDetectionOptionsDto probeDetectionOptions)
            : base(id, computedValueTypes, computationOptions)
        {
            Type = ProbeTypeDto.Line;
            ProbeDetectionOptions = probeDetectionOptions;
        }

        /// <summary>
        /// Non-nullable, so an unset L0 reads as 0.
        /// </summary>
        public decimal L0 { get; set; }
        public decimal ApiTotalLengthOffset { get; set; }
        public Line3D Line { get; set; }
        /// <summary>
        /// Typed as the abstract base, so any detection option variant, or null, may be passed. The
        /// extreme line and crack types accept only the AI variant.
        /// </summary>
        public ProbeDetectionOptionsDto ProbeDetectionOptions { get; }
    }

    public class ReferenceBendLineProbeDto : ReferenceLineProbeDto
    {
        public ReferenceBendLineProbeDto(string id, IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes, PointComputationOptionsDto computationOptions,
            ProbeDetectionOptionsDto probeDetectionOptions)
            : base(id, computedValueTypes, computationOptions, probeDetectionOptions)
        {
            Type = ProbeTypeDto.BendLine;

            // Starts as an empty list, so InnerPoints is not null until replaced. The entries
            // themselves may be null.
            InnerPoints = new List<Point3D?>();
        }

        public bool AreInnerMarkersMouseEditable { get; set; }
        public ColoredSegmentValueTypeDto SegmentValueType { get; set; }
        public MapScaleRangeTypeDto ScaleType { get; set; }
        public double CustomMinMapValue { get; set; }
        public double CustomMaxMapValue { get; set; }
        public double MaxRadius { get; set; }
        public BendLineComputationMethodDto ComputationMethod { get; set; }
        public IReadOnlyList<Point3D?> InnerPoints { get; set; }
        public double InitialDeflection { get; set; }
    }

    /// <summary>
    /// Shared base for the extreme and rod line probes. It accepts only
    /// SpecimenAiDetectionOptionsDto and leaves Type to its subclasses.
    /// </summary>
    public abstract class ReferenceExtremeLineProbeBaseDto : ReferenceProbeDto
    {
        protected ReferenceExtremeLineProbeBaseDto(
            string id, IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes, PointComputationOptionsDto computationOptions,
            SpecimenAiDetectionOptionsDto probeDetectionOptions)
            : base(id, computedValueTypes, computationOptions)
        {
            ProbeDetectionOptions = probeDetectionOptions;
        }

        /// <summary>
        /// Declared here rather than inherited from ReferenceLineProbeDto, so code that handles
        /// line probes through that type does not reach these values.
        /// </summary>
        public decimal L0 { get; set; }
        public decimal ApiTotalLengthOffset { get; set; }
        public Line3D DirectionLine { get; set; }
        public int L0SegmentCount { get; set; }
        public bool ShowStrainDistribution { get; set; }
        public MapScaleRangeTypeDto ScaleType { get; set; }
        public double CustomMinMapValue { get; set; }
        public double CustomMaxMapValue { get; set; }
        public SpecimenAiDetectionOptionsDto ProbeDetectionOptions { get; }
    }

    /// <summary>
    /// Extreme line probe adding tracking switches and an optional averaging threshold that stays
    /// null when unset.
    /// </summary>
    public class ReferenceExtremeLineProbeDto : ReferenceExtremeLineProbeBaseDto
    {
        public ReferenceExtremeLineProbeDto(string id, IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes, PointComputationOptionsDto computationOptions,
            SpecimenAiDetectionOptionsDto probeDetectionOptions)
            : base(id, computedValueTypes, computationOptions, probeDetectionOptions)
        {
            Type = ProbeTypeDto.ExtremeLine;
        }

        public bool ComputeAllPoints { get; set; }

        public bool StopTrackingWhenLost { get; set; }
        public decimal? AverageUntilAbsStrainPercentReached { get; set; }
        public TensileTrackerOptionsDto TensileTrackerOptions { get; set; }
    }

    /// <summary>
    /// Rod line probe adding a point spacing, a velocity threshold per frame and a linear strain
    /// threshold.
    /// </summary>
    public class ReferenceRodLineProbeDto : ReferenceExtremeLineProbeBaseDto
    {
        public ReferenceRodLineProbeDto(string id, IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes,
            PointComputationOptionsDto computationOptions,
            SpecimenAiDetectionOptionsDto probeDetectionOptions)
            : base(id, computedValueTypes, computationOptions, probeDetectionOptions)
        {
            Type = ProbeTypeDto.RodLine;
        }

        public double PointsDistance { get; set; }
        public double VelocityThresholdPxPerFrame { get; set; }
        public decimal LinearStrainThresholdPercent { get; set; }
    }

    /// <summary>
    /// Defines a probe parameters for a tracked transversal line area.
    /// </summary>
    public class ReferenceTransLineProbeDto : ReferenceLineProbeDto
    {
        /// <summary>
        /// Edge detection and tensile tracker options are kept by this class, while detection
        /// options pass to the line base. Type is set after the base call, so TransLine replaces
        /// Line.
        /// </summary>
        public ReferenceTransLineProbeDto(string id, IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes, PointComputationOptionsDto computationOptions,
            EdgeDetectionOptionsDto edgeDetection, TensileTrackerOptionsDto tensileTrackerOptions, ProbeDetectionOptionsDto probeDetectionOptions)
            : base(id, computedValueTypes, computationOptions, probeDetectionOptions)
        {
            EdgeDetection = edgeDetection;
            TensileTrackerOptions = tensileTrackerOptions;
            Type = ProbeTypeDto.TransLine;

            // Starts as an empty list, so WidthLines is not null until replaced. The entries
            // themselves may be null.
            WidthLines = new List<Line3D?>();
        }

        public IReadOnlyList<Line3D?> WidthLines { get; set; }
        /// <summary>
        /// A separate, settable set of computation options, unlike the inherited get-only
        /// ComputationOptions.
        /// </summary>
        public PointComputationOptionsDto TransComputationOptions { get; set; }
        public decimal UniformWidth { get; set; }
        public bool IsWidthMaintained { get; set; }
        public bool IsAxialLineTracked { get; set; }
        public bool AreWidthLinesOverEndPoints { get; set; }
        public decimal AdvancedValueLowerStrainThresholdPercent { get; set; }
        public decimal AdvancedValueUpperStrainThresholdPercent { get; set; }
        public int AdvancedValueSmoothingWindowSize { get; set; }
        public int PrecisionValuePolynomialDegree { get; set; }
        /// <summary>
        /// Nullable, so the point count can be left unset.
        /// </summary>
        public int? PrecisionValueNumberOfPoints { get; set; }
        public bool PrecisionValueSkipMissingAndBoundaryPoints { get; set; }
        public decimal? AverageUntilAbsStrainPercentReached { get; set; }
        public EdgeDetectionOptionsDto EdgeDetection { get; }
        public bool AlignDetectedEdges { get; set; }
        public bool AlignAxialLine { get; set; }
        /// <summary>
        /// Also filled by the constructor but settable afterwards, while EdgeDetection is get-only.
        /// </summary>
        public TensileTrackerOptionsDto TensileTrackerOptions { get; set; }
    }

    /// <summary>
    /// Defines a probe parameters for a tracked crack.
    /// </summary>
    public class ReferenceCrackProbeDto : ReferenceProbeDto
    {
        /// <summary>
        /// Crack probe that derives directly from the base rather than from the line probes. Like
        /// the extreme line types, it accepts only the AI detection options.
        /// </summary>
        public ReferenceCrackProbeDto(
            string id, IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes, PointComputationOptionsDto computationOptions,
            EdgeDetectionOptionsDto edgeDetection, SpecimenAiDetectionOptionsDto probeDetectionOptions)
            : base(id, computedValueTypes, computationOptions)
        {
            EdgeDetection = edgeDetection;
            Type = ProbeTypeDto.CrackProbe;
            ProbeDetectionOptions = probeDetectionOptions;
        }

        public Line3D GuidingLine { get; set; }
        public int LineCount { get; set; }
        public decimal UniformWidth { get; set; }
        public decimal StartOffset { get; set; }
        public decimal CrackStrainStartThresholdPercent { get; set; }
        public decimal CrackStrainEndThresholdPercent { get; set; }
        public decimal CrackAbsoluteExtensionStartThreshold { get; set; }
        public decimal CrackAbsoluteExtensionEndThreshold { get; set; }
        public bool UseAbsoluteThreshold { get; set; }
        /// <summary>
        /// Compares only the active threshold pair: the absolute extensions when
        /// UseAbsoluteThreshold is set, the strain percentages otherwise. For example, absolute
        /// start and end values of 0.2 give true even if the strain thresholds differ.
        /// </summary>
        public bool KeepSameThresholds => UseAbsoluteThreshold
            ? CrackAbsoluteExtensionStartThreshold == CrackAbsoluteExtensionEndThreshold
            : CrackStrainStartThresholdPercent == CrackStrainEndThresholdPercent;

        public int InterpolationDegree { get; set; }

        public bool ShowAxialLine { get; set; }
        public bool ShowCrackLine { get; set; }
        public bool ShowWidthLines { get; set; }
        public EdgeDetectionOptionsDto EdgeDetection { get; }
        public SpecimenAiDetectionOptionsDto ProbeDetectionOptions { get; }
    }

    public class ReferenceTorsionLineProbeDto : ReferenceLineProbeDto
    {
        /// <summary>
        /// Torsion line probe. It stores its edge detection options, passes detection options to
        /// the line base, then sets Type to TorsionLine.
        /// </summary>
        public ReferenceTorsionLineProbeDto(
            string id, IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes, PointComputationOptionsDto computationOptions,
            EdgeDetectionOptionsDto edgeDetection, ProbeDetectionOptionsDto probeDetectionOptions)
            : base(id, computedValueTypes, computationOptions, probeDetectionOptions)
        {
            EdgeDetection = edgeDetection;
            Type = ProbeTypeDto.TorsionLine;
        }

        public decimal CircularSampleDiameter { get; set; }
        public int InnerPointCount { get; set; }
        public decimal StartOffset { get; set; }
        public EdgeDetectionOptionsDto EdgeDetection { get; }
    }
}
