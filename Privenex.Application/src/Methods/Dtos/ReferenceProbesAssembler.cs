/*
 * Converts reference probes between their transfer form (DTO) and their domain form, in both
 * directions, with one switch case per probe type. Loading reads the DTO's Type tag and casts to
 * the matching DTO class. It then builds the domain probe through its constructor and object
 * initializer, taking the matching layout service from the caller's array where that probe type
 * needs one. After that it applies the shared steps: line-probe extras, alias, computed value
 * types and computation options. Saving checks the probe and its computation options for null,
 * converts the shared parts once, builds the type-specific DTO, then copies the alias and line
 * geometry.
 */
using System;
using System.Linq;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Settings;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Mono2D.PerspectiveEvaluator;
using GalriNor.Common.LinearAlgebra.RobustRegression;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.PolygonArea;
using Utils.Common.Extensions;
using WpfCanvas.ProbeServices;

namespace Privenex.Application.Methods.Dtos
{
    /// <summary> Static class used to create probes from DTOs and vice versa </summary>
    public static class ReferenceProbesAssembler
    {



        #region publicInternal methods

        /// <summary> Creates reference probe from given dto </summary>
        internal static Probe CreateReferenceProbeFromDto(ReferenceProbeDto probeDto, bool is3D, string lengthUnitName, IProbeLayoutService[] layoutServices)
        {
            // Declared without a value. Every case either assigns it or throws, which is what lets
            // the compiler accept its use after the switch.
            Probe probe;
            // The DTO's Type tag alone picks the case, and each case casts straight to its DTO
            // class. A DTO whose tag disagrees with its runtime class throws InvalidCastException
            // instead of being handled by another case.
            switch (probeDto.Type)
            {
                case ProbeTypeDto.TorsionLine:
                    var torsionLineProbeDto = (ReferenceTorsionLineProbeDto)probeDto;
                    // Single() needs exactly one ITorsionLineLayoutService in the array. Zero or
                    // two or more throw InvalidOperationException, so the caller's array must hold
                    // one service of each kind used by the probes it loads.
                    var torsionLineProbeLayoutService = layoutServices.OfType<ITorsionLineLayoutService>().Single();
                    // DetectAxisAtStart is read from EdgeDetection.DetectEdgesAtStart, so the flag
                    // travels inside the edge-detection DTO. The save case packs it back in
                    // through MapEdgeDetectorOptionsToDto, which keeps the round trip consistent.
                    probe = new TorsionLineProbe(torsionLineProbeDto.Id, is3D, lengthUnitName, torsionLineProbeDto.L0, torsionLineProbeDto.Line,
                        torsionLineProbeDto.CircularSampleDiameter, torsionLineProbeDto.InnerPointCount, torsionLineProbeDto.StartOffset, torsionLineProbeLayoutService)
                    {
                        EdgeDetection = OptionsAssembler.MapEdgeDetectionOptionsDtoToDomain(torsionLineProbeDto.EdgeDetection),
                        DetectAxisAtStart = torsionLineProbeDto.EdgeDetection.DetectEdgesAtStart,
                    };
                    break;
                case ProbeTypeDto.CrackProbe:
                    var crackProbeDto = (ReferenceCrackProbeDto)probeDto;
                    // Like the torsion case, Single() throws if the array holds no
                    // ICrackProbeLayoutService or more than one.
                    var crackProbeLayoutService = layoutServices.OfType<ICrackProbeLayoutService>().Single();

                    // Both the absolute thresholds and the percent thresholds are copied whatever
                    // UseAbsoluteThreshold says. Flipping that flag later still finds the other
                    // pair of values in place. DetectEdgesAtStart again comes from inside the
                    // edge-detection DTO.
                    probe = new CrackProbe(crackProbeDto.Id, is3D, lengthUnitName, crackProbeDto.StartOffset, crackProbeDto.GuidingLine, crackProbeDto.LineCount,
                            crackProbeDto.UniformWidth, crackProbeLayoutService)
                    {
                        UseAbsoluteThreshold = crackProbeDto.UseAbsoluteThreshold,
                        CrackAbsoluteExtensionStartThreshold = crackProbeDto.CrackAbsoluteExtensionStartThreshold,
                        CrackAbsoluteExtensionEndThreshold = crackProbeDto.CrackAbsoluteExtensionEndThreshold,
                        CrackStrainStartThresholdPercent = crackProbeDto.CrackStrainStartThresholdPercent,
                        CrackStrainEndThresholdPercent = crackProbeDto.CrackStrainEndThresholdPercent,
                        InterpolationDegree = crackProbeDto.InterpolationDegree,
                        ShowAxialLine = crackProbeDto.ShowAxialLine,
                        ShowCrackLine = crackProbeDto.ShowCrackLine,
                        ShowWidthLines = crackProbeDto.ShowWidthLines,
                        EdgeDetection = OptionsAssembler.MapEdgeDetectionOptionsDtoToDomain(crackProbeDto.EdgeDetection),
                        ProbeDetectionOptions = OptionsAssembler.ProbeDetectionOptionsDtoToDomain(crackProbeDto.ProbeDetectionOptions),
                        DetectEdgesAtStart = crackProbeDto.EdgeDetection.DetectEdgesAtStart,
                    };
                    break;
                case ProbeTypeDto.ExtremeLine:
                    var extremeLineProbeDto = (ReferenceExtremeLineProbeDto)probeDto;
                    // First() is used here instead of Single(). Several IExtremeLineLayoutService
                    // instances are accepted and the earliest in array order is used, while an
                    // array with none still throws InvalidOperationException.
                    var extremeLineProbeLayoutService = layoutServices.OfType<IExtremeLineLayoutService>().First();
                    // The DTO field AverageUntilAbsStrainPercentReached feeds the domain
                    // LinearStrainThresholdPercent, and ApiTotalLengthOffset feeds
                    // TotalLengthOffset. The save case maps them back pair for pair, so renaming
                    // either side means changing both cases.
                    probe = new ExtremeLineProbe(extremeLineProbeDto.Id, is3D, lengthUnitName, extremeLineProbeDto.L0, extremeLineProbeDto.DirectionLine, extremeLineProbeDto.L0SegmentCount,
                        extremeLineProbeLayoutService)
                    {
                        ComputeAllPoints = extremeLineProbeDto.ComputeAllPoints,
                        StopTrackingWhenLost = extremeLineProbeDto.StopTrackingWhenLost,
                        LinearStrainThresholdPercent = extremeLineProbeDto.AverageUntilAbsStrainPercentReached,
                        TensileTrackerOptions = OptionsAssembler.MapTensileTrackerDtoToDomain(extremeLineProbeDto.TensileTrackerOptions),
                        ProbeDetectionOptions = OptionsAssembler.ProbeDetectionOptionsDtoToDomain(extremeLineProbeDto.ProbeDetectionOptions),
                        ShowStrainDistribution = extremeLineProbeDto.ShowStrainDistribution,
                        MapScaleRangeType = extremeLineProbeDto.ScaleType.ConvertTo<MapScaleRangeType>(),
                        CustomMinMapValue = extremeLineProbeDto.CustomMinMapValue,
                        CustomMaxMapValue = extremeLineProbeDto.CustomMaxMapValue,
                        TotalLengthOffset = extremeLineProbeDto.ApiTotalLengthOffset,
                    };
                    break;
                case ProbeTypeDto.RodLine:
                    var rodLineProbeDto = (ReferenceRodLineProbeDto)probeDto;
                    // Single() throws unless exactly one IRodLineLayoutService is present.
                    var rodLineProbeLayoutService = layoutServices.OfType<IRodLineLayoutService>().Single();
                    // PointsDistance goes to the constructor with the geometry, while the velocity
                    // and strain thresholds are set afterwards through the initializer. Both the
                    // DTO and the domain probe use the name LinearStrainThresholdPercent, unlike
                    // the extreme-line mapping.
                    probe = new RodLineProbe(rodLineProbeDto.Id, is3D, lengthUnitName, rodLineProbeDto.L0, rodLineProbeDto.DirectionLine, rodLineProbeDto.L0SegmentCount, rodLineProbeDto.PointsDistance,
                        rodLineProbeLayoutService)
                    {
                        VelocityThresholdPxPerFrame = rodLineProbeDto.VelocityThresholdPxPerFrame,
                        LinearStrainThresholdPercent = rodLineProbeDto.LinearStrainThresholdPercent,
                        ShowStrainDistribution = rodLineProbeDto.ShowStrainDistribution,
                        MapScaleRangeType = rodLineProbeDto.ScaleType.ConvertTo<MapScaleRangeType>(),
                        CustomMinMapValue = rodLineProbeDto.CustomMinMapValue,
                        CustomMaxMapValue = rodLineProbeDto.CustomMaxMapValue,
                        TotalLengthOffset = rodLineProbeDto.ApiTotalLengthOffset,
                        ProbeDetectionOptions = OptionsAssembler.ProbeDetectionOptionsDtoToDomain(rodLineProbeDto.ProbeDetectionOptions),
                    };
                    break;
                case ProbeTypeDto.BendLine:
                    var bendLineProbeDto = (ReferenceBendLineProbeDto)probeDto;
                    // Single() throws unless exactly one IBendLineLayoutService is present.
                    var bendLineProbeLayoutService = layoutServices.OfType<IBendLineLayoutService>().Single();
                    // InnerPoints is handed to the constructor. The save case fills this DTO field
                    // from ReferenceInnerPoints, so a round trip restores the reference positions
                    // of the inner markers.
                    probe = new BendLineProbe(bendLineProbeDto.Id, is3D, lengthUnitName, bendLineProbeDto.L0, bendLineProbeDto.Line, bendLineProbeDto.InnerPoints, bendLineProbeLayoutService)
                    {
                        AreInnerMarkersMouseEditable = bendLineProbeDto.AreInnerMarkersMouseEditable,
                        ColoredSegmentValueType = bendLineProbeDto.SegmentValueType.ConvertTo<ColoredSegmentValueType>(),
                        MapScaleRangeType = bendLineProbeDto.ScaleType.ConvertTo<MapScaleRangeType>(),
                        CustomMinMapValue = bendLineProbeDto.CustomMinMapValue,
                        CustomMaxMapValue = bendLineProbeDto.CustomMaxMapValue,
                        MaxRadius = bendLineProbeDto.MaxRadius,
                        ComputationMethod = bendLineProbeDto.ComputationMethod.ConvertTo<BendLineComputationMethod>(),
                        InitialDeflection = bendLineProbeDto.InitialDeflection,
                    };
                    break;
                case ProbeTypeDto.TransLine:
                    var transLineProbeDto = (ReferenceTransLineProbeDto)probeDto;
                    // Single() throws unless exactly one ITransLineLayoutService is present.
                    var transLineProbeLayoutService = layoutServices.OfType<ITransLineLayoutService>().Single();
                    // WidthLines goes to the constructor, and the save case takes it from
                    // ReferenceWidthLines. Every threshold, smoothing and polynomial setting below
                    // is copied one to one under the same name on both sides.
                    probe = new TransLineProbe(transLineProbeDto.Id, is3D, lengthUnitName, transLineProbeDto.L0, transLineProbeDto.Line, transLineProbeDto.WidthLines, transLineProbeLayoutService)
                    {
                        UniformWidth = transLineProbeDto.UniformWidth,
                        IsWidthMaintained = transLineProbeDto.IsWidthMaintained,
                        IsAxialLineTracked = transLineProbeDto.IsAxialLineTracked,
                        AreWidthLinesOverEndPoints = transLineProbeDto.AreWidthLinesOverEndPoints,
                        AdvancedValueLowerStrainThresholdPercent = transLineProbeDto.AdvancedValueLowerStrainThresholdPercent,
                        AdvancedValueUpperStrainThresholdPercent = transLineProbeDto.AdvancedValueUpperStrainThresholdPercent,
                        AdvancedValueSmoothingWindowSize = transLineProbeDto.AdvancedValueSmoothingWindowSize,
                        PrecisionValuePolynomialDegree = transLineProbeDto.PrecisionValuePolynomialDegree,
                        PrecisionValueNumberOfPoints = transLineProbeDto.PrecisionValueNumberOfPoints,
                        PrecisionValueSkipMissingAndBoundaryPoints = transLineProbeDto.PrecisionValueSkipMissingAndBoundaryPoints,
                        AverageUntilAbsStrainPercentReached = transLineProbeDto.AverageUntilAbsStrainPercentReached,
                        EdgeDetection = OptionsAssembler.MapEdgeDetectionOptionsDtoToDomain(transLineProbeDto.EdgeDetection),
                        DetectEdgesAtStart = transLineProbeDto.EdgeDetection.DetectEdgesAtStart,
                        AlignDetectedEdges = transLineProbeDto.AlignDetectedEdges,
                        AlignAxialLine = transLineProbeDto.AlignAxialLine,
                        TensileTrackerOptions = OptionsAssembler.MapTensileTrackerDtoToDomain(transLineProbeDto.TensileTrackerOptions),
                    };
                    break;
                case ProbeTypeDto.Line:
                    var lineProbeDto = (ReferenceLineProbeDto)probeDto;
                    // A plain line probe gets no layout service and no initializer. Its detection
                    // options and total-length offset are set by the LineProbe block after the
                    // switch.
                    probe = new LineProbe(lineProbeDto.Id, is3D, lengthUnitName, lineProbeDto.L0, lineProbeDto.Line);
                    break;
                case ProbeTypeDto.AnchorPoint:
                    var anchorProbeDto = (ReferenceAnchorPointProbeDto)probeDto;
                    // No layout service is needed. Method is converted to the EvaluationMethod
                    // type nested in the calibration library's PerspectiveEvaluator, and the save
                    // case converts it back to EvaluationMethodDto.
                    probe = new AnchorPointProbe(anchorProbeDto.Id, is3D, lengthUnitName, anchorProbeDto.Point)
                    {
                        Multiplier = anchorProbeDto.Multiplier,
                        Mode = anchorProbeDto.Mode.ConvertTo<MotionRemovalMode>(),
                        Method = anchorProbeDto.Method.ConvertTo<PerspectiveEvaluator.EvaluationMethod>(),
                    };
                    break;
                case ProbeTypeDto.Point:
                    var pointProbeDto = (ReferencePointProbeDto)probeDto;
                    // Only the id, the 3D flag, the unit name and the point are used. The save
                    // case reads the point back from ReferencePoint.
                    probe = new PointProbe(pointProbeDto.Id, is3D, lengthUnitName, pointProbeDto.Point);
                    break;
                case ProbeTypeDto.DicArea:
                    var dicAreaProbeDto = (ReferenceDicAreaProbeDto)probeDto;
                    // Single() throws unless exactly one IDicAreaLayoutService is present.
                    var dicAreaProbeLayoutService = layoutServices.OfType<IDicAreaLayoutService>().Single();
                    // The constructor takes the inputs used to build the area: polygon, custom
                    // points, holes, approximate point count, generator type and smoothing step
                    // count. TensorType is the only setting mapped through MethodAssembler instead
                    // of ConvertTo.
                    probe = new DicAreaProbe(dicAreaProbeDto.Id, is3D, lengthUnitName, dicAreaProbeDto.WorldPolygon,
                        dicAreaProbeDto.CustomPoints, dicAreaProbeDto.WorldHoles, dicAreaProbeDto.ApproximatePointCount,
                        dicAreaProbeDto.AreaMeshType.ConvertTo<PolygonAreaGeneratorType>(), dicAreaProbeDto.SmoothingStepCount,
                        dicAreaProbeLayoutService)
                    {
                        TensorType = MethodAssembler.TensorTypeDtoToDomain(dicAreaProbeDto.TensorType),
                        AreGapsFilled = dicAreaProbeDto.AreGapsFilled,
                        AveragingPointCount = dicAreaProbeDto.AveragingPointCount,
                        RegressionType = dicAreaProbeDto.RegressionType.ConvertTo<RobustRegressionType>(),
                        MapValueType = dicAreaProbeDto.MapValueType.ConvertTo<MapValueType>(),
                        MapScaleRangeType = dicAreaProbeDto.MapScaleRangeType.ConvertTo<MapScaleRangeType>(),
                        CustomMinMapValue = dicAreaProbeDto.CustomMinMapValue,
                        CustomMaxMapValue = dicAreaProbeDto.CustomMaxMapValue,
                        MainShape = dicAreaProbeDto.MainShape.ConvertTo<DicAreaPolygonShape>(),
                        HoleShape = dicAreaProbeDto.HoleShape.ConvertTo<DicAreaPolygonShape>(),
                        MainEllipsePointCount = dicAreaProbeDto.MainEllipsePointCount,
                        HoleEllipsePointCount = dicAreaProbeDto.HoleEllipsePointCount,
                        ShowWireframe = dicAreaProbeDto.ShowWireframe,
                        ShowContours = dicAreaProbeDto.ShowContours,
                        HideColorMap = dicAreaProbeDto.HideColorMap,
                        UsesCustomPoints = dicAreaProbeDto.UsesCustomPoints,
                        ColorScaleType = dicAreaProbeDto.ColorScaleType.ConvertTo<DicAreaColorScaleType>(),
                        DiscreteColorScaleSteps = dicAreaProbeDto.DiscreteColorScaleSteps,
                        ScaleIsVertical = dicAreaProbeDto.ScaleIsVertical,
                        ScaleWindowRelativePosition = dicAreaProbeDto.ScaleWindowRelativePosition,
                        DetectedPointSpacingPx = dicAreaProbeDto.DetectedPointSpacingPx,
                        PatternQuality = dicAreaProbeDto.PatternQuality,
                        ClusteringFactor = dicAreaProbeDto.ClusteringFactor,
                        MaximumBoundaryDistancePx = dicAreaProbeDto.MaximumBoundaryDistancePx,
                        DetectionMode = dicAreaProbeDto.DetectionMode.ConvertTo<MeshDetectionMode>(),
                    };
                    break;
                case ProbeTypeDto.Net:
                    var netProbeDto = (ReferenceNetProbeDto)probeDto;
                    // The net is rebuilt from its node list and the edge node indices, with no
                    // layout service. EdgeValueType converts to ColoredSegmentValueType, the same
                    // domain type the bend line uses for its segments.
                    probe = new NetProbe(netProbeDto.Id, is3D, lengthUnitName, netProbeDto.Nodes, netProbeDto.EdgeNodeIndices)
                    {
                        ColoredEdgeValueType = netProbeDto.EdgeValueType.ConvertTo<ColoredSegmentValueType>(),
                        MapScaleRangeType = netProbeDto.ScaleType.ConvertTo<MapScaleRangeType>(),
                        CustomMinMapValue = netProbeDto.CustomMinMapValue,
                        CustomMaxMapValue = netProbeDto.CustomMaxMapValue,
                    };
                    break;
                case ProbeTypeDto.Rosette:
                    var rosetteProbeDto = (ReferenceRosetteProbeDto)probeDto;
                    // Single() throws unless exactly one IRosetteProbeLayoutService is present.
                    var rosetteProbeLayoutService = layoutServices.OfType<IRosetteProbeLayoutService>().Single();
                    // The rosette is rebuilt from its center, radius, radial count, ring count,
                    // ring gradient and inner radius. The save case also writes RosettePointCount
                    // and EdgeIndices, and this load case reads neither.
                    probe = new RosetteProbe(rosetteProbeDto.Id, is3D, lengthUnitName, rosetteProbeDto.CenterPoint, rosetteProbeDto.RosetteRadius, rosetteProbeDto.RadialsCount,
                        rosetteProbeDto.RingCount, rosetteProbeDto.RingGradient, rosetteProbeDto.InnerRadius, rosetteProbeLayoutService)
                    {
                        CircleDetectionOptions = OptionsAssembler.CircleDetectionOptionsDtoToDomain(rosetteProbeDto.CircleDetectionOptions),
                    };
                    break;
                case ProbeTypeDto.ValsaBexool:
                    var valsaBexoolProbeDto = (ReferenceValsaBexoolProbeDto)probeDto;
                    // ValsaBexoolProbe is the only probe built without is3D.
                    probe = new ValsaBexoolProbe(valsaBexoolProbeDto.Id, lengthUnitName, valsaBexoolProbeDto.ControlPoints)
                    {
                        Width = valsaBexoolProbeDto.Width,
                        Length = valsaBexoolProbeDto.Length,
                        GammaAngleDeg = valsaBexoolProbeDto.GammaAngleDeg,
                        TryOptimize = valsaBexoolProbeDto.TryOptimize,
                        PrimaryPointIndex = valsaBexoolProbeDto.PrimaryPointIndex,
                    };
                    break;
                case ProbeTypeDto.None:
                    // A tag left at None is reported as an invalid state instead of an argument
                    // error. The message appends whatever the DTO's ToString returns.
                    throw new InvalidOperationException("Probe type not initialized: " + probeDto);
                default:
                    // Reached by any tag without a case, for example a number cast to ProbeTypeDto
                    // that names no member.
                    throw new ArgumentOutOfRangeException(nameof(probeDto));
            }

            // The pattern matches LineProbe and any class derived from it, after whichever case
            // built the probe. The DTO cast throws InvalidCastException if the probe is a
            // LineProbe but the DTO is not a ReferenceLineProbeDto. Because these assignments come
            // after the case's initializer, they replace any value the initializer set for the
            // same two properties.
            if (probe is LineProbe lineProbe)
            {
                var lineProbeGenericDto = (ReferenceLineProbeDto)probeDto;
                lineProbe.ProbeDetectionOptions = OptionsAssembler.ProbeDetectionOptionsDtoToDomain(lineProbeGenericDto.ProbeDetectionOptions);
                lineProbe.TotalLengthOffset = lineProbeGenericDto.ApiTotalLengthOffset;
            }

            // The alias is copied for every probe type, after construction, so no constructor
            // needs it.
            probe.Alias = probeDto.Alias;

            // Select is lazy. Each ConvertTo runs only when SetComputedValueTypes enumerates the
            // sequence, so a conversion failure is raised from inside that call.
            var computedValueTypes = probeDto.ComputedValueTypes.Select(t => t.ConvertTo<ComputedValueType>());
            probe.SetComputedValueTypes(computedValueTypes);

            // Runs last, when the probe already has its type-specific settings, alias and computed
            // value types. Any return value is discarded.
            OptionsAssembler.TryUpdateDomainProbeComputationOptionsFromDto(probe, probeDto);

            return probe;
        }


        internal static ReferenceProbeDto ReferenceProbeToDto(Probe probe)
        {
            // Fails with ArgumentNullException before any property is read.
            if (probe == null)
            {
                throw new ArgumentNullException(nameof(probe));
            }

            // nameof on a member access yields just "ComputationOptions" as the parameter name.
            // The check is needed because the options are converted unconditionally below, before
            // the switch.
            if (probe.ComputationOptions == null)
            {
                throw new ArgumentNullException(nameof(probe.ComputationOptions));
            }

            // ToList converts the computed value types once and eagerly. Conversion errors
            // therefore surface here, before any DTO is built, and the resulting list goes to
            // whichever DTO constructor the switch picks.
            var computedValueTypes = probe.ComputedValueTypes.Select(t => t.ConvertTo<ComputedValueTypeDto>()).ToList();
            // Converted once and shared by every case through the DTO constructors.
            var computationOptions = OptionsAssembler.ComputationOptionsToDto(probe.ComputationOptions);
            ReferenceProbeDto dto;
            // Switches on the domain ProbeType, whose member names carry a Probe suffix. The names
            // differ from the ProbeTypeDto tags used when loading, so both switches must be kept
            // in step.
            switch (probe.Type)
            {
                case ProbeType.TorsionLineProbe:
                    var torsionLineProbe = (TorsionLineProbe)probe;
                    // DetectAxisAtStart is packed into the edge-detection DTO, where the load case
                    // reads it back as EdgeDetection.DetectEdgesAtStart.
                    var torsionLineEdgeDetectionOptions = OptionsAssembler.MapEdgeDetectorOptionsToDto(torsionLineProbe.EdgeDetection, torsionLineProbe.DetectAxisAtStart);
                    var specimenAiOptions = OptionsAssembler.ProbeDetectionOptionsToDto(torsionLineProbe.ProbeDetectionOptions);
                    // L0 and Line are not set in this initializer. The only assignment of them on
                    // this path is the ReferenceLineProbeDto block after the switch.
                    dto = new ReferenceTorsionLineProbeDto(probe.Id, computedValueTypes, computationOptions, torsionLineEdgeDetectionOptions, specimenAiOptions)
                    {
                        CircularSampleDiameter = torsionLineProbe.CircularSampleDiameter,
                        InnerPointCount = torsionLineProbe.InnerPointCount,
                        StartOffset = torsionLineProbe.StartOffset,
                    };
                    break;
                case ProbeType.CrackProbe:
                    var crackProbe = (CrackProbe)probe;
                    // DetectEdgesAtStart is packed into the edge-detection DTO in the same way as
                    // the torsion flag.
                    var crackEdgeDetectionOptions = OptionsAssembler.MapEdgeDetectorOptionsToDto(crackProbe.EdgeDetection, crackProbe.DetectEdgesAtStart);
                    var crackSpecimenAiOptions = OptionsAssembler.ProbeDetectionOptionsToDto(crackProbe.ProbeDetectionOptions);
                    // GuidingLine, LineCount, UniformWidth and StartOffset mirror the constructor
                    // arguments of the load case. The remaining fields mirror its initializer,
                    // including both threshold pairs.
                    dto = new ReferenceCrackProbeDto(probe.Id, computedValueTypes, computationOptions, crackEdgeDetectionOptions, crackSpecimenAiOptions)
                    {
                        GuidingLine = crackProbe.GuidingLine,
                        LineCount = crackProbe.LineCount,
                        UniformWidth = crackProbe.UniformWidth,
                        StartOffset = crackProbe.StartOffset,
                        CrackStrainStartThresholdPercent = crackProbe.CrackStrainStartThresholdPercent,
                        CrackStrainEndThresholdPercent = crackProbe.CrackStrainEndThresholdPercent,
                        CrackAbsoluteExtensionStartThreshold = crackProbe.CrackAbsoluteExtensionStartThreshold,
                        CrackAbsoluteExtensionEndThreshold = crackProbe.CrackAbsoluteExtensionEndThreshold,
                        UseAbsoluteThreshold = crackProbe.UseAbsoluteThreshold,
                        InterpolationDegree = crackProbe.InterpolationDegree,
                        ShowAxialLine = crackProbe.ShowAxialLine,
                        ShowCrackLine = crackProbe.ShowCrackLine,
                        ShowWidthLines = crackProbe.ShowWidthLines,
                    };
                    break;
                case ProbeType.ExtremeLineProbe:
                    var extremeLineProbe = (ExtremeLineProbe)probe;
                    // The tensile tracker options are converted before the DTO is built and set
                    // through the initializer. Detection options go through the constructor.
                    var tensileTrackerOptions = OptionsAssembler.MapTensileTrackerOptionsToDto(extremeLineProbe.TensileTrackerOptions);
                    var detectionOptions = OptionsAssembler.ProbeDetectionOptionsToDto(extremeLineProbe.ProbeDetectionOptions);
                    // LinearStrainThresholdPercent is written into
                    // AverageUntilAbsStrainPercentReached, and TotalLengthOffset into
                    // ApiTotalLengthOffset, reversing the load mapping.
                    dto = new ReferenceExtremeLineProbeDto(probe.Id, computedValueTypes, computationOptions, detectionOptions)
                    {
                        L0 = extremeLineProbe.L0,
                        DirectionLine = extremeLineProbe.DirectionLine,
                        L0SegmentCount = extremeLineProbe.L0SegmentCount,
                        ComputeAllPoints = extremeLineProbe.ComputeAllPoints,
                        StopTrackingWhenLost = extremeLineProbe.StopTrackingWhenLost,
                        AverageUntilAbsStrainPercentReached = extremeLineProbe.LinearStrainThresholdPercent,
                        TensileTrackerOptions = tensileTrackerOptions,
                        ShowStrainDistribution = extremeLineProbe.ShowStrainDistribution,
                        ScaleType = extremeLineProbe.MapScaleRangeType.ConvertTo<MapScaleRangeTypeDto>(),
                        CustomMinMapValue = extremeLineProbe.CustomMinMapValue,
                        CustomMaxMapValue = extremeLineProbe.CustomMaxMapValue,
                        ApiTotalLengthOffset = extremeLineProbe.TotalLengthOffset,
                    };
                    break;
                case ProbeType.RodLineProbe:
                    var rodLine = (RodLineProbe)probe;
                    var rodSpecimenAiOptions = OptionsAssembler.ProbeDetectionOptionsToDto(rodLine.ProbeDetectionOptions);
                    // Rod-line settings are copied under the same names used by the load case. The
                    // offset is stored as ApiTotalLengthOffset.
                    dto = new ReferenceRodLineProbeDto(probe.Id, computedValueTypes, computationOptions, rodSpecimenAiOptions)
                    {
                        L0 = rodLine.L0,
                        DirectionLine = rodLine.DirectionLine,
                        L0SegmentCount = rodLine.L0SegmentCount,
                        LinearStrainThresholdPercent = rodLine.LinearStrainThresholdPercent,
                        VelocityThresholdPxPerFrame = rodLine.VelocityThresholdPxPerFrame,
                        PointsDistance = rodLine.PointsDistance,
                        ShowStrainDistribution = rodLine.ShowStrainDistribution,
                        ScaleType = rodLine.MapScaleRangeType.ConvertTo<MapScaleRangeTypeDto>(),
                        CustomMinMapValue = rodLine.CustomMinMapValue,
                        CustomMaxMapValue = rodLine.CustomMaxMapValue,
                        ApiTotalLengthOffset = rodLine.TotalLengthOffset,
                    };
                    break;
                case ProbeType.BendLineProbe:
                    var bendLine = (BendLineProbe)probe;
                    var bendSpecimenAiOptions = OptionsAssembler.ProbeDetectionOptionsToDto(bendLine.ProbeDetectionOptions);
                    // InnerPoints is taken from ReferenceInnerPoints, which the load case passes
                    // back to the constructor.
                    dto = new ReferenceBendLineProbeDto(probe.Id, computedValueTypes, computationOptions, bendSpecimenAiOptions)
                    {
                        AreInnerMarkersMouseEditable = bendLine.AreInnerMarkersMouseEditable,
                        SegmentValueType = bendLine.ColoredSegmentValueType.ConvertTo<ColoredSegmentValueTypeDto>(),
                        ScaleType = bendLine.MapScaleRangeType.ConvertTo<MapScaleRangeTypeDto>(),
                        CustomMinMapValue = bendLine.CustomMinMapValue,
                        CustomMaxMapValue = bendLine.CustomMaxMapValue,
                        MaxRadius = bendLine.MaxRadius,
                        ComputationMethod = bendLine.ComputationMethod.ConvertTo<BendLineComputationMethodDto>(),
                        InnerPoints = bendLine.ReferenceInnerPoints,
                        InitialDeflection = bendLine.InitialDeflection,
                    };
                    break;
                case ProbeType.TransLineProbe:
                    var transLine = (TransLineProbe)probe;
                    var edgeDetectionOptions = OptionsAssembler.MapEdgeDetectorOptionsToDto(transLine.EdgeDetection, transLine.DetectEdgesAtStart);
                    var transTensileTrackerOptions = OptionsAssembler.MapTensileTrackerOptionsToDto(transLine.TensileTrackerOptions);
                    var transSpecimenAiOptions = OptionsAssembler.ProbeDetectionOptionsToDto(transLine.ProbeDetectionOptions);
                    // The edge-detection, tensile-tracker and detection options all go through the
                    // constructor. TransComputationOptions uses the same ComputationOptionsToDto
                    // as the probe-wide options, and the load case does not read it in its
                    // initializer.
                    dto = new ReferenceTransLineProbeDto(probe.Id, computedValueTypes, computationOptions, edgeDetectionOptions, transTensileTrackerOptions, transSpecimenAiOptions)
                    {
                        WidthLines = transLine.ReferenceWidthLines,
                        TransComputationOptions = OptionsAssembler.ComputationOptionsToDto(transLine.TransComputationOptions),
                        UniformWidth = transLine.UniformWidth,
                        IsWidthMaintained = transLine.IsWidthMaintained,
                        IsAxialLineTracked = transLine.IsAxialLineTracked,
                        AreWidthLinesOverEndPoints = transLine.AreWidthLinesOverEndPoints,
                        AverageUntilAbsStrainPercentReached = transLine.AverageUntilAbsStrainPercentReached,
                        AdvancedValueLowerStrainThresholdPercent = transLine.AdvancedValueLowerStrainThresholdPercent,
                        AdvancedValueUpperStrainThresholdPercent = transLine.AdvancedValueUpperStrainThresholdPercent,
                        AdvancedValueSmoothingWindowSize = transLine.AdvancedValueSmoothingWindowSize,
                        PrecisionValuePolynomialDegree = transLine.PrecisionValuePolynomialDegree,
                        PrecisionValueNumberOfPoints = transLine.PrecisionValueNumberOfPoints,
                        PrecisionValueSkipMissingAndBoundaryPoints = transLine.PrecisionValueSkipMissingAndBoundaryPoints,
                        AlignDetectedEdges = transLine.AlignDetectedEdges,
                        AlignAxialLine = transLine.AlignAxialLine,
                    };
                    break;
                case ProbeType.LineProbe:
                    // Only the detection options are converted here. L0, Line and the offset are
                    // written by the ReferenceLineProbeDto block after the switch.
                    var lineProbeOptions = OptionsAssembler.ProbeDetectionOptionsToDto(((LineProbe)probe).ProbeDetectionOptions);
                    dto = new ReferenceLineProbeDto(probe.Id, computedValueTypes, computationOptions, lineProbeOptions);
                    break;
                case ProbeType.AnchorPointProbe:
                    var anchorProbe = (AnchorPointProbe)probe;
                    // Point is taken from ReferencePoint. Mode and Method are converted to their
                    // DTO types, reversing the load case.
                    dto = new ReferenceAnchorPointProbeDto(probe.Id, computedValueTypes, computationOptions)
                    {
                        Point = anchorProbe.ReferencePoint,
                        Multiplier = anchorProbe.Multiplier,
                        Mode = anchorProbe.Mode.ConvertTo<MotionRemovalModeDto>(),
                        Method = anchorProbe.Method.ConvertTo<EvaluationMethodDto>(),
                    };
                    break;
                case ProbeType.PointProbe:
                    var pointProbe = (PointProbe)probe;
                    dto = new ReferencePointProbeDto(probe.Id, computedValueTypes, computationOptions)
                    {
                        Point = pointProbe.ReferencePoint,
                    };
                    break;
                case ProbeType.DicAreaProbe:
                    var dicAreaProbe = (DicAreaProbe)probe;
                    // WorldPolygon and WorldHoles come from PolygonVertices and HoleVertices.
                    // Triangles and MeshPoints are copied from the probe's current Mesh, but the
                    // load case builds the probe from the polygon, holes, custom points and mesh
                    // settings without reading them.
                    dto = new ReferenceDicAreaProbeDto(probe.Id, computedValueTypes, computationOptions)
                    {
                        ApproximatePointCount = dicAreaProbe.ApproximatePointCount,
                        AreaMeshType = dicAreaProbe.AreaMeshType.ConvertTo<DicAreaMeshTypeDto>(),
                        SmoothingStepCount = dicAreaProbe.SmoothingStepCount,
                        TensorType = MethodAssembler.TensorTypeToDto(dicAreaProbe.TensorType),
                        AreGapsFilled = dicAreaProbe.AreGapsFilled,
                        AveragingPointCount = dicAreaProbe.AveragingPointCount,
                        RegressionType = dicAreaProbe.RegressionType.ConvertTo<DicAreaRegressionTypeDto>(),
                        MapValueType = dicAreaProbe.MapValueType.ConvertTo<DicMapValueTypeDto>(),
                        MapScaleRangeType = dicAreaProbe.MapScaleRangeType.ConvertTo<MapScaleRangeTypeDto>(),
                        CustomMinMapValue = dicAreaProbe.CustomMinMapValue,
                        CustomMaxMapValue = dicAreaProbe.CustomMaxMapValue,
                        MainShape = dicAreaProbe.MainShape.ConvertTo<DicAreaPolygonShapeDto>(),
                        HoleShape = dicAreaProbe.HoleShape.ConvertTo<DicAreaPolygonShapeDto>(),
                        MainEllipsePointCount = dicAreaProbe.MainEllipsePointCount,
                        HoleEllipsePointCount = dicAreaProbe.HoleEllipsePointCount,
                        ShowWireframe = dicAreaProbe.ShowWireframe,
                        ShowContours = dicAreaProbe.ShowContours,
                        HideColorMap = dicAreaProbe.HideColorMap,
                        UsesCustomPoints = dicAreaProbe.UsesCustomPoints,
                        WorldPolygon = dicAreaProbe.PolygonVertices,
                        CustomPoints = dicAreaProbe.CustomPoints,
                        WorldHoles = dicAreaProbe.HoleVertices,
                        Triangles = dicAreaProbe.Mesh.Triangles,
                        MeshPoints = dicAreaProbe.Mesh.Points,
                        ColorScaleType = dicAreaProbe.ColorScaleType.ConvertTo<DicAreaColorScaleTypeDto>(),
                        DiscreteColorScaleSteps = dicAreaProbe.DiscreteColorScaleSteps,
                        ScaleIsVertical = dicAreaProbe.ScaleIsVertical,
                        ScaleWindowRelativePosition = dicAreaProbe.ScaleWindowRelativePosition,
                        DetectedPointSpacingPx = dicAreaProbe.DetectedPointSpacingPx,
                        PatternQuality = dicAreaProbe.PatternQuality,
                        ClusteringFactor = dicAreaProbe.ClusteringFactor,
                        MaximumBoundaryDistancePx = dicAreaProbe.MaximumBoundaryDistancePx,
                        DetectionMode = dicAreaProbe.DetectionMode.ConvertTo<DicAreaMeshDetectionModeDto>(),
                    };
                    break;
                case ProbeType.NetProbe:
                    var netProbe = (NetProbe)probe;
                    // Nodes and EdgeNodeIndices are the same two inputs the load case passes to
                    // the NetProbe constructor.
                    dto = new ReferenceNetProbeDto(probe.Id, computedValueTypes, computationOptions)
                    {
                        Nodes = netProbe.Nodes,
                        EdgeNodeIndices = netProbe.EdgeNodeIndices,
                        EdgeValueType = netProbe.ColoredEdgeValueType.ConvertTo<ColoredSegmentValueTypeDto>(),
                        ScaleType = netProbe.MapScaleRangeType.ConvertTo<MapScaleRangeTypeDto>(),
                        CustomMinMapValue = netProbe.CustomMinMapValue,
                        CustomMaxMapValue = netProbe.CustomMaxMapValue,
                    };
                    break;
                case ProbeType.RosetteProbe:
                    var rosetteProbe = (RosetteProbe)probe;
                    // Circle detection options are converted before the DTO is built and passed to
                    // its constructor.
                    var circleDetectionOptions = OptionsAssembler.CircleDetectionOptionsToDto(rosetteProbe.CircleDetectionOptions);
                    // RosettePointCount comes from ReferencePointCount. It and EdgeIndices are
                    // written here alongside the geometry inputs the load constructor takes.
                    dto = new ReferenceRosetteProbeDto(probe.Id, computedValueTypes, computationOptions, circleDetectionOptions)
                    {
                        CenterPoint = rosetteProbe.CenterPoint,
                        RosetteRadius = rosetteProbe.RosetteRadius,
                        RadialsCount = rosetteProbe.RadialsCount,
                        RingCount = rosetteProbe.RingCount,
                        RingGradient = rosetteProbe.RingGradient,
                        InnerRadius = rosetteProbe.InnerRadius,
                        RosettePointCount = rosetteProbe.ReferencePointCount,
                        EdgeIndices = rosetteProbe.EdgeIndices,
                    };
                    break;
                case ProbeType.ValsaBexoolProbe:
                    var valsaBexoolProbe = (ValsaBexoolProbe)probe;
                    // ControlPoints and the remaining settings mirror the load case. No 3D flag is
                    // stored for this probe.
                    dto = new ReferenceValsaBexoolProbeDto(probe.Id, computedValueTypes, computationOptions)
                    {
                        ControlPoints = valsaBexoolProbe.ControlPoints,
                        Width = valsaBexoolProbe.Width,
                        Length = valsaBexoolProbe.Length,
                        GammaAngleDeg = valsaBexoolProbe.GammaAngleDeg,
                        TryOptimize = valsaBexoolProbe.TryOptimize,
                        PrimaryPointIndex = valsaBexoolProbe.PrimaryPointIndex,
                    };
                    break;
                case ProbeType.None:
                    // Mirrors the load side: a probe whose type is None is an invalid state, and
                    // its ToString text goes into the message.
                    throw new InvalidOperationException("Probe type not initialized: " + probe);
                default:
                    // Reached by any ProbeType value without a case.
                    throw new ArgumentOutOfRangeException(nameof(probe));
            }

            // The alias is copied for every DTO type after construction, matching the load side.
            dto.Alias = probe.Alias;

            // Matches ReferenceLineProbeDto and any DTO class derived from it. The cast throws
            // InvalidCastException if such a DTO was built for a probe that is not a LineProbe.
            // These assignments come after the case's initializer, so they win over any value it
            // set for L0 or ApiTotalLengthOffset.
            if (dto is ReferenceLineProbeDto lineDto)
            {
                // Line is taken from ReferenceLine, which the load case passes back to the probe
                // constructors that take a Line.
                var lineProbe = (LineProbe)probe;
                lineDto.L0 = lineProbe.L0;
                lineDto.Line = lineProbe.ReferenceLine;
                lineDto.ApiTotalLengthOffset = lineProbe.TotalLengthOffset;
            }

            return dto;
        }
        #endregion
    }
}
