/*
 * Turns a computed probe into the matching tracked-probe DTO. It switches on the probe's
 * ProbeType, casts the probe to the computed interface for that type and copies geometry and
 * computed values into a DTO of that type. Each branch pulls the probe's reference, tracked and
 * display geometry. It also copies whichever current values, ranges and segment values that probe
 * type exposes, converting computed values with ToComputedValueDto. After the switch, shared
 * fields are filled in one place: the Id for every DTO, and the line geometry for any DTO that is
 * a TrackedLineProbeDto. Unset or unrecognised probe types end in an exception, so every DTO
 * returned has a type-specific shape.
 */
using System;
using System.Linq;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Vectors;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Application.Measurement.Dtos
{
    internal static class TrackedProbesAssembler
    {
        /// <summary>
        /// Returns a new DTO on each call. The display options are read only by the DIC area
        /// branch, which picks its vector type from them.
        /// </summary>
        internal static TrackedProbeDto TrackedProbeToDto(IComputedProbe trackedProbe, VectorDisplayOptions vectorDisplayOptions)
        {
            // A null probe is rejected before its Type is read.
            if (trackedProbe == null) throw new ArgumentNullException(nameof(trackedProbe));
            TrackedProbeDto dto;

            // Each case casts by the Type value rather than by a runtime type check, so a probe
            // whose Type does not match the interface it implements fails here with an
            // InvalidCastException.
            switch (trackedProbe.Type)
            {
                case ProbeType.TorsionLineProbe:
                    var radialLineTorsionProbe = (IComputedTorsionLineProbe)trackedProbe;
                    // Inner twists and inner distances to the fixture are each fetched once as
                    // arrays, then converted entry by entry below.
                    var warpedInnerTwists = radialLineTorsionProbe.GetInnerPointTwistsComputedValues();
                    var warpedInnerDistances = radialLineTorsionProbe.GetInnerPointDistancesToFixtureComputedValues();

                    var tltWarpedInnerTwistDtos = new ComputedValueDto[warpedInnerTwists.Length];
                    var tltWarpedInnerDistancesToFixtureDtos = new ComputedValueDto[warpedInnerDistances.Length];
                    // One pass fills both DTO arrays, so entry i of each DTO array holds the
                    // converted value at index i of its source array.
                    for (var i = 0; i < radialLineTorsionProbe.TrackedInnerPoints.Count; i++)
                    {
                        tltWarpedInnerTwistDtos[i] = warpedInnerTwists[i].ToComputedValueDto();
                        tltWarpedInnerDistancesToFixtureDtos[i] = warpedInnerDistances[i].ToComputedValueDto();
                    }

                    // The end twist is read as the probe's current TwistDegrees value, while the
                    // start twist and the start and end distances to the fixture use dedicated
                    // getters.
                    dto = new TrackedTorsionLineProbeDto
                    {
                        ReferenceInnerPoints = radialLineTorsionProbe.ReferenceInnerPoints,
                        TrackedInnerPoints = radialLineTorsionProbe.TrackedInnerPoints,
                        DisplayInnerPoints = radialLineTorsionProbe.GetDisplayInnerPoints(),
                        StartTwistDegrees = radialLineTorsionProbe.GetStartPointTwistComputedValue().ToComputedValueDto(),
                        EndTwistDegrees = radialLineTorsionProbe.GetCurrentValue(ComputedValueType.TwistDegrees, false).ToComputedValueDto(),
                        InnerTwistsDegrees = tltWarpedInnerTwistDtos,
                        StartDistanceToFixture = radialLineTorsionProbe.GetStartPointDistanceToFixtureComputedValue().ToComputedValueDto(),
                        EndDistanceToFixture = radialLineTorsionProbe.GetEndPointDistanceToFixtureComputedValue().ToComputedValueDto(),
                        InnerDistancesToFixture = tltWarpedInnerDistancesToFixtureDtos
                    };
                    break;
                // Crack probes carry a guiding line and a set of width lines, each in reference,
                // tracked and display form; the only computed value is the current crack length.
                case ProbeType.CrackProbe:
                    var crackLineProbe = (IComputedCrackProbe)trackedProbe;
                    dto = new TrackedCrackProbeDto
                    {
                        ReferenceGuidingLine = crackLineProbe.ReferenceGuidingLine,
                        TrackedGuidingLine = crackLineProbe.TrackedGuidingLine,
                        DisplayGuidingLine = crackLineProbe.GetDisplayGuidingLine(),
                        ReferenceWidthLines = crackLineProbe.ReferenceWidthLines,
                        TrackedWidthLines = crackLineProbe.TrackedWidthLines,
                        DisplayWidthLines = crackLineProbe.GetDisplayWidthLines(),
                        CrackLength = crackLineProbe.GetCurrentValue(ComputedValueType.CrackLength, false).ToComputedValueDto()
                    };
                    break;
                // Extreme and rod line probes share the same value and range shape; MaxL0LineIndex
                // is copied to the DTO under the name MaxL0PointStartIndex.
                case ProbeType.ExtremeLineProbe:
                    var exLineProbe = (IComputedExtremeLineProbe)trackedProbe;
                    dto = new TrackedExtremeLineProbeDto
                    {
                        ReferencePoints = exLineProbe.ReferencePoints,
                        TrackedPoints = exLineProbe.TrackedPoints,
                        DisplayPoints = exLineProbe.GetDisplayPoints(),
                        MaxL0PointStartIndex = exLineProbe.MaxL0LineIndex,
                        StrainPercent = exLineProbe.GetCurrentValue(ComputedValueType.StrainPercent, false).ToComputedValueDto(),
                        LocalRange = exLineProbe.GetValueRange(MapScaleRangeType.Local),
                        GlobalRange = exLineProbe.GetValueRange(MapScaleRangeType.Global),
                        UnifiedRange = exLineProbe.GetValueRange(MapScaleRangeType.Unified),
                        SegmentValues = exLineProbe.SegmentValues
                    };
                    break;
                // Unlike the extreme line branch, the rod line DTO gets no reference points, only
                // tracked and display points.
                case ProbeType.RodLineProbe:
                    var localLineProbe = (IComputedRodLineProbe)trackedProbe;
                    dto = new TrackedRodLineProbeDto
                    {
                        TrackedPoints = localLineProbe.TrackedPoints,
                        DisplayPoints = localLineProbe.GetDisplayPoints(),
                        MaxL0PointStartIndex = localLineProbe.MaxL0LineIndex,
                        StrainPercent = localLineProbe.GetCurrentValue(ComputedValueType.StrainPercent, false).ToComputedValueDto(),
                        LocalRange = localLineProbe.GetValueRange(MapScaleRangeType.Local),
                        GlobalRange = localLineProbe.GetValueRange(MapScaleRangeType.Global),
                        UnifiedRange = localLineProbe.GetValueRange(MapScaleRangeType.Unified),
                        SegmentValues = localLineProbe.SegmentValues
                    };
                    break;
                // Bend line ranges come from GetSegmentValueRange rather than GetValueRange, and
                // the headline value is the current maximum deflection.
                case ProbeType.BendLineProbe:
                    var radialLineBendProbe = (IComputedBendLineProbe)trackedProbe;
                    dto = new TrackedBendLineProbeDto
                    {
                        ReferenceInnerPoints = radialLineBendProbe.ReferenceInnerPoints,
                        TrackedInnerPoints = radialLineBendProbe.TrackedInnerPoints,
                        DisplayInnerPoints = radialLineBendProbe.GetDisplayInnerPoints(),
                        MaxDeflection = radialLineBendProbe.GetCurrentValue(ComputedValueType.MaxDeflection, false).ToComputedValueDto(),
                        LocalRange = radialLineBendProbe.GetSegmentValueRange(MapScaleRangeType.Local),
                        GlobalRange = radialLineBendProbe.GetSegmentValueRange(MapScaleRangeType.Global),
                        UnifiedRange = radialLineBendProbe.GetSegmentValueRange(MapScaleRangeType.Unified),
                        SegmentValues = radialLineBendProbe.SegmentValues
                    };
                    break;
                // Besides the width lines, the single MinWidthLine is copied next to its current
                // MinWidth value.
                case ProbeType.TransLineProbe:
                    var transLineProbe = (IComputedTransLineProbe)trackedProbe;
                    dto = new TrackedTransLineProbeDto
                    {
                        ReferenceWidthLines = transLineProbe.ReferenceWidthLines,
                        TrackedWidthLines = transLineProbe.TrackedWidthLines,
                        DisplayWidthLines = transLineProbe.GetDisplayWidthLines(),
                        MinWidthLine = transLineProbe.MinWidthLine,
                        MinWidth = transLineProbe.GetCurrentValue(ComputedValueType.MinWidth, false).ToComputedValueDto(),
                    };
                    break;
                // Only DeltaLength is set here; the line geometry is attached after the switch by
                // the TrackedLineProbeDto check.
                case ProbeType.LineProbe:
                    var lineDto = (IComputedLineProbe)trackedProbe;
                    dto = new TrackedLineProbeDto
                    {
                        DeltaLength = lineDto.GetCurrentValue(ComputedValueType.DeltaLength, false).ToComputedValueDto()
                    };
                    break;
                // Anchor and plain point probes are both read through IComputedPointProbe, but the
                // anchor DTO keeps only the three positions and no computed values.
                case ProbeType.AnchorPointProbe:
                    var anchorPointDto = (IComputedPointProbe)trackedProbe;
                    dto = new TrackedAnchorPointProbeDto
                    {
                        ReferencePoint = anchorPointDto.ReferencePoint,
                        TrackedPoint = anchorPointDto.TrackedPoint,
                        DisplayPoint = anchorPointDto.GetDisplayPoint()
                    };
                    break;
                case ProbeType.PointProbe:
                    var pointDto = (IComputedPointProbe)trackedProbe;
                    // Velocity becomes a vector only when all three components have a value; if
                    // VelocityZ has none, VelocityVector is null even when X and Y are set.
                    var dx = pointDto.GetCurrentValue(ComputedValueType.VelocityX, false);
                    var dy = pointDto.GetCurrentValue(ComputedValueType.VelocityY, false);
                    var dz = pointDto.GetCurrentValue(ComputedValueType.VelocityZ, false);
                    var velocityDto = dx.Value == null || dy.Value == null || dz.Value == null
                        ? (Vector3D?)null
                        : new Vector3D(dx.Value.Value, dy.Value.Value, dz.Value.Value);

                    // Acceleration follows the same all-or-nothing rule, giving a null
                    // AccelerationVector when any axis is missing.
                    var ax = pointDto.GetCurrentValue(ComputedValueType.AccelerationX, false);
                    var ay = pointDto.GetCurrentValue(ComputedValueType.AccelerationY, false);
                    var az = pointDto.GetCurrentValue(ComputedValueType.AccelerationZ, false);
                    var aVelocityDto = ax.Value == null || ay.Value == null || az.Value == null
                        ? (Vector3D?)null
                        : new Vector3D(ax.Value.Value, ay.Value.Value, az.Value.Value);
                    dto = new TrackedPointProbeDto
                    {
                        ReferencePoint = pointDto.ReferencePoint,
                        TrackedPoint = pointDto.TrackedPoint,
                        DisplayPoint = pointDto.GetDisplayPoint(),
                        PositionDeltaXY = pointDto.GetCurrentValue(ComputedValueType.PositionDeltaXY, false)
                            .ToComputedValueDto(),
                        VelocityVector = velocityDto,
                        AccelerationVector = aVelocityDto
                    };
                    break;
                // Map values use the probe's own MapValueType, while map vectors use the caller's
                // DisplayedVectorType; both sequences are turned into arrays with ToArray.
                case ProbeType.DicAreaProbe:
                    var dicAreaProbe = (IComputedDicAreaProbe)trackedProbe;
                    dto = new TrackedDicAreaProbeDto
                    {
                        ReferencePoints = dicAreaProbe.ReferencePoints,
                        TrackedPoints = dicAreaProbe.TrackedPoints,
                        DisplayPoints = dicAreaProbe.GetDisplayPoints(),
                        MapValues = dicAreaProbe.GetMapValues(dicAreaProbe.MapValueType).ToArray(),
                        MapVectors = dicAreaProbe.GetDisplayVectors(vectorDisplayOptions.DisplayedVectorType).ToArray(),
                        LocalRange = dicAreaProbe.GetLocalRange(),
                        GlobalRange = dicAreaProbe.GetGlobalRange(),
                        UnifiedRange = dicAreaProbe.GetUnifiedRange(),
                    };
                    break;
                // Net probes report their values per edge through GetEdgeValues instead of as
                // segment values.
                case ProbeType.NetProbe:
                    var netProbe = (IComputedNetProbe)trackedProbe;
                    dto = new TrackedNetProbeDto
                    {
                        ReferencePoints = netProbe.ReferencePoints,
                        TrackedPoints = netProbe.TrackedPoints,
                        DisplayPoints = netProbe.GetDisplayPoints(),
                        LocalRange = netProbe.GetValueRange(MapScaleRangeType.Local),
                        GlobalRange = netProbe.GetValueRange(MapScaleRangeType.Global),
                        UnifiedRange = netProbe.GetValueRange(MapScaleRangeType.Unified),
                        EdgeValues = netProbe.GetEdgeValues(),
                    };
                    break;
                // Rosette and ValsaBexool probes carry positions only: reference, tracked and
                // display points.
                case ProbeType.RosetteProbe:
                    var rosetteProbe = (IComputedRosetteProbe)trackedProbe;
                    dto = new TrackedRosetteProbeDto
                    {
                        ReferencePoints = rosetteProbe.ReferencePoints,
                        TrackedPoints = rosetteProbe.TrackedPoints,
                        DisplayPoints = rosetteProbe.GetDisplayPoints()
                    };
                    break;
                case ProbeType.ValsaBexoolProbe:
                    var bridgeProbe = (IComputedValsaBexoolProbe)trackedProbe;
                    dto = new TrackedValsaBexoolProbeDto
                    {
                        ReferencePoints = bridgeProbe.ReferencePoints,
                        TrackedPoints = bridgeProbe.TrackedPoints,
                        DisplayPoints = bridgeProbe.GetDisplayPoints()
                    };
                    break;
                // ProbeType.None is reported apart from unrecognised values, with the probe's
                // string form in the message.
                case ProbeType.None:
                    throw new InvalidOperationException($"Probe type not initialized: {trackedProbe}");
                default:
                    throw new ArgumentOutOfRangeException(nameof(trackedProbe));
            }

            // Every path that reaches this line has assigned dto, because the remaining branches
            // throw, so the Id is copied once for all types.
            dto.Id = trackedProbe.Id;

            // Line geometry is added to any DTO that is a TrackedLineProbeDto, reading the
            // reference, tracked and display lines through IComputedLineProbe.
            if (dto is TrackedLineProbeDto dtoTrkLn)
            {
                var iTrkLn = (IComputedLineProbe)trackedProbe;
                dtoTrkLn.ReferenceLine = iTrkLn.ReferenceLine;
                dtoTrkLn.TrackedLine = iTrkLn.TrackedLine;
                dtoTrkLn.DisplayLine = iTrkLn.GetDisplayLine();
            }

            return dto;
        }
    }
}
