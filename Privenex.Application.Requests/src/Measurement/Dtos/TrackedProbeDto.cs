/*
 * Defines the payloads that describe each probe's computed state. Each concrete class fixes its
 * probe kind in its constructor through the protected Type setter, and most carry Reference,
 * Tracked and Display geometry next to ComputedValueDto results. Derived constructors run after
 * their base constructors, so in chained classes the last assignment wins and Type names the most
 * derived kind. Point-list probes inherit their three point lists from TrackedPointsProbeDto.
 */
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Measurement.Dtos
{
    /// <summary>
    /// Root of the hierarchy. Type has a protected setter, so only derived classes can assign it,
    /// while any caller can set Id.
    /// </summary>
    public abstract class TrackedProbeDto
    {
        public ProbeTypeDto Type { get; protected set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// Abstract base for probes described by point lists. It sets no Type itself, so each concrete
    /// subclass assigns one in its constructor.
    /// </summary>
    public abstract class TrackedPointsProbeDto : TrackedProbeDto
    {
        public IReadOnlyList<Point3D?> ReferencePoints { get; set; }
        public IReadOnlyList<Point3D?> TrackedPoints { get; set; }
        public IReadOnlyList<Point3D?> DisplayPoints { get; set; }
    }

    public class TrackedPointProbeDto : TrackedProbeDto
    {
        public TrackedPointProbeDto()
        {
            Type = ProbeTypeDto.Point;
        }

        public Point3D? ReferencePoint { get; set; }
        public Point3D? TrackedPoint { get; set; }
        public Point3D? DisplayPoint { get; set; }
        /// <summary>
        /// ComputedValueDto is a struct, so an unset property reads as a default with Value null
        /// and IsErrored false.
        /// </summary>
        public ComputedValueDto PositionDeltaXY { get; set; }
        public Vector3D? VelocityVector { get; set; }
        public Vector3D? AccelerationVector { get; set; }
    }

    public class TrackedAnchorPointProbeDto : TrackedProbeDto
    {
        public TrackedAnchorPointProbeDto()
        {
            Type = ProbeTypeDto.AnchorPoint;
        }

        public Point3D? ReferencePoint { get; set; }
        public Point3D? TrackedPoint { get; set; }
        public Point3D? DisplayPoint { get; set; }
    }

    public class TrackedLineProbeDto : TrackedProbeDto
    {
        public TrackedLineProbeDto()
        {
            Type = ProbeTypeDto.Line;
        }

        public Line3D? ReferenceLine { get; set; }
        public Line3D? TrackedLine { get; set; }
        public Line3D? DisplayLine { get; set; }
        public ComputedValueDto DeltaLength { get; set; }
    }

    public class TrackedBendLineProbeDto : TrackedLineProbeDto
    {
        /// <summary>
        /// Runs after the TrackedLineProbeDto constructor, so Type is first set to Line and then
        /// overwritten with BendLine.
        /// </summary>
        public TrackedBendLineProbeDto()
        {
            Type = ProbeTypeDto.BendLine;
        }

        /// <summary>
        /// The inner point lists follow the same Reference, Tracked and Display triple as the
        /// inherited lines, and each entry is nullable.
        /// </summary>
        public IReadOnlyList<Point3D?> ReferenceInnerPoints { get; set; }
        public IReadOnlyList<Point3D?> TrackedInnerPoints { get; set; }
        public IReadOnlyList<Point3D?> DisplayInnerPoints { get; set; }
        public ComputedValueDto MaxDeflection { get; set; }
        public Range2D LocalRange { get; set; }
        public Range2D GlobalRange { get; set; }
        public Range2D UnifiedRange { get; set; }
        /// <summary>
        /// Per-segment values are nullable per entry and sit alongside the Local, Global and
        /// Unified ranges.
        /// </summary>
        public IReadOnlyList<double?> SegmentValues { get; set; }
    }

    public class TrackedExtremeLineProbeDto : TrackedProbeDto
    {
        public TrackedExtremeLineProbeDto()
        {
            Type = ProbeTypeDto.ExtremeLine;
        }

        public ComputedValueDto StrainPercent { get; set; }
        public IReadOnlyList<Point3D?> ReferencePoints { get; set; }
        public IReadOnlyList<Point3D?> TrackedPoints { get; set; }
        public IReadOnlyList<Point3D?> DisplayPoints { get; set; }
        /// <summary>
        /// Null when no start index is set.
        /// </summary>
        public int? MaxL0PointStartIndex { get; set; }
        public Range2D LocalRange { get; set; }
        public Range2D GlobalRange { get; set; }
        public Range2D UnifiedRange { get; set; }
        public IReadOnlyList<double?> SegmentValues { get; set; }
    }

    public class TrackedRodLineProbeDto : TrackedExtremeLineProbeDto
    {
        /// <summary>
        /// Type ends as RodLine because this runs after the TrackedExtremeLineProbeDto constructor
        /// sets ExtremeLine. All data members are inherited.
        /// </summary>
        public TrackedRodLineProbeDto()
        {
            Type = ProbeTypeDto.RodLine;
        }
    }

    public class TrackedTransLineProbeDto : TrackedLineProbeDto
    {
        /// <summary>
        /// Overwrites the Line kind set by the base constructor. The width lines add to the
        /// inherited Reference, Tracked and Display lines.
        /// </summary>
        public TrackedTransLineProbeDto()
        {
            Type = ProbeTypeDto.TransLine;
        }

        public IReadOnlyList<Line3D?> ReferenceWidthLines { get; set; }
        public IReadOnlyList<Line3D?> TrackedWidthLines { get; set; }
        public IReadOnlyList<Line3D?> DisplayWidthLines { get; set; }
        public Line3D? MinWidthLine { get; set; }
        public ComputedValueDto MinWidth { get; set; }
    }

    public class TrackedCrackProbeDto : TrackedProbeDto
    {
        /// <summary>
        /// Derives directly from TrackedProbeDto rather than the line probe, so it declares its own
        /// guiding-line triple instead of inheriting one.
        /// </summary>
        public TrackedCrackProbeDto()
        {
            Type = ProbeTypeDto.CrackProbe;
        }

        public IReadOnlyList<Line3D?> ReferenceWidthLines { get; set; }
        public IReadOnlyList<Line3D?> TrackedWidthLines { get; set; }
        public IReadOnlyList<Line3D?> DisplayWidthLines { get; set; }
        public Line3D? ReferenceGuidingLine { get; set; }
        public Line3D? TrackedGuidingLine { get; set; }
        public Line3D? DisplayGuidingLine { get; set; }
        public ComputedValueDto CrackLength { get; set; }
    }

    public class TrackedTorsionLineProbeDto : TrackedLineProbeDto
    {
        public TrackedTorsionLineProbeDto()
        {
            // Runs after the TrackedLineProbeDto constructor, replacing Line with TorsionLine.
            Type = ProbeTypeDto.TorsionLine;
        }

        public IReadOnlyList<Point3D?> ReferenceInnerPoints { get; set; }
        public IReadOnlyList<Point3D?> TrackedInnerPoints { get; set; }
        public IReadOnlyList<Point3D?> DisplayInnerPoints { get; set; }
        public ComputedValueDto StartTwistDegrees { get; set; }
        public ComputedValueDto EndTwistDegrees { get; set; }
        /// <summary>
        /// Per-inner-point results sit next to separate start and end values. A newly created array
        /// of these structs starts with non-errored entries whose Value is null.
        /// </summary>
        public ComputedValueDto[] InnerTwistsDegrees { get; set; }
        public ComputedValueDto StartDistanceToFixture { get; set; }
        public ComputedValueDto EndDistanceToFixture { get; set; }
        public ComputedValueDto[] InnerDistancesToFixture { get; set; }
    }

    public class TrackedDicAreaProbeDto : TrackedPointsProbeDto
    {
        public TrackedDicAreaProbeDto()
        {
            Type = ProbeTypeDto.DicArea;
        }

        /// <summary>
        /// Only this probe declares its ranges as Range2D?, so each range may be missing.
        /// </summary>
        public Range2D? LocalRange { get; set; }
        public Range2D? GlobalRange { get; set; }
        public Range2D? UnifiedRange { get; set; }
        /// <summary>
        /// Each scalar map value and each map vector is nullable.
        /// </summary>
        public IReadOnlyList<double?> MapValues { get; set; }
        public IReadOnlyList<Vector3D?> MapVectors { get; set; }
    }

    public class TrackedNetProbeDto : TrackedPointsProbeDto
    {
        public TrackedNetProbeDto()
        {
            Type = ProbeTypeDto.Net;
        }

        public Range2D LocalRange { get; set; }
        public Range2D GlobalRange { get; set; }
        public Range2D UnifiedRange { get; set; }
        /// <summary>
        /// Each entry pairs a nullable PositionDeltaXY with a nullable AreaDelta.
        /// </summary>
        public IReadOnlyList<(double? PositionDeltaXY, double? AreaDelta)> EdgeValues { get; set; }
    }

    /// <summary>
    /// Adds no members, so only its Type sets it apart from the other point-list probes.
    /// </summary>
    public class TrackedRosetteProbeDto : TrackedPointsProbeDto
    {
        public TrackedRosetteProbeDto()
        {
            Type = ProbeTypeDto.Rosette;
        }
    }

    /// <summary>
    /// Adds no members, so only its Type sets it apart from the other point-list probes.
    /// </summary>
    public class TrackedValsaBexoolProbeDto : TrackedPointsProbeDto
    {
        public TrackedValsaBexoolProbeDto()
        {
            Type = ProbeTypeDto.ValsaBexool;
        }
    }
}
