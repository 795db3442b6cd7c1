/*
 * Copies values from an edited reference-probe DTO onto the matching domain probe in a collection,
 * picking the probe by Id. The update always goes through the probe's TryUpdateProbe with a
 * parameters object built from the DTO, the onlyPosition flag and the coordinate mapper. Unless
 * onlyPosition is set, it also copies the alias, computation options and the per-type display,
 * detection and threshold settings. Each ProbeType has its own branch, which casts both the probe
 * and the DTO to the matching concrete types. A DTO whose concrete type does not match the probe's
 * ProbeType fails the cast with InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Mono2D.PerspectiveEvaluator;
using GalriNor.Common.LinearAlgebra.RobustRegression;
using GalriNor.Types.Calibration;
using GalriNor.Types.PolygonArea;
using Utils.Common.Extensions;

namespace Privenex.Application.Measurement.Dtos
{
	/// <summary>
	/// Stateless helper. Each call mutates the probe instance it finds in the caller's collection
	/// in place rather than returning a new object.
	/// </summary>
	internal static class ReferenceProbesUpdater
	{
		/// <summary>
		/// When onlyPosition is true, only the geometry fields reach the probe, through
		/// TryUpdateProbe with updateOnlyPositionKeepL0 set. For a crack probe, for example, the
		/// moved guiding line is applied, but the alias, thresholds and display flags stay as they
		/// were. The mapper is handed to every parameters object so TryUpdateProbe receives the
		/// coordinate mapping alongside the DTO values.
		/// </summary>
		public static void UpdateDomainProbeFromDtoById(
			IReadOnlyCollection<Probe> probes,
			ReferenceProbeDto dto,
			bool onlyPosition,
			IDisplayCoordinatesMapper mapper)
		{
			// The argument checks run before any lookup, so a null argument leaves every probe
			// untouched.
			if (probes == null)
				throw new ArgumentNullException(nameof(probes));
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));
			if (mapper == null)
				throw new ArgumentNullException(nameof(mapper));

			// Single throws InvalidOperationException when no probe has the DTO's Id or when two
			// or more do. The Ids in the collection therefore must be unique, and the DTO must
			// refer to an existing probe.
			Probe probe = probes.Single(p => p.Id == dto.Id);
			// The alias and computation options are shared by every probe type. They are written
			// here, before the type switch, so they are already changed if a later cast or
			// TryUpdateProbe call throws.
			if (!onlyPosition)
			{
				probe.Alias = dto.Alias;
				// Which options this copies, and when it skips them, is decided inside
				// TryUpdateDomainProbeComputationOptionsFromDto. This method ignores its outcome.
				probe.TryUpdateDomainProbeComputationOptionsFromDto(dto);

				// The pattern test matches on the probe's runtime type, and the dto is then cast
				// with a hard cast. If the probe is a LineProbe but the DTO is not a
				// ReferenceLineProbeDto, this throws InvalidCastException before the type switch
				// runs.
				if (probe is LineProbe lineProbe)
				{
					ReferenceLineProbeDto lineProbeDto = (ReferenceLineProbeDto)dto;
					lineProbe.ProbeDetectionOptions = lineProbeDto.ProbeDetectionOptions.ProbeDetectionOptionsDtoToDomain();
				}
			}

			// The switch dispatches on the probe's Type property rather than its runtime class.
			// Type must therefore agree with the concrete class, or the cast at the top of the
			// matching case throws.
			switch (probe.Type)
			{
				case ProbeType.TorsionLineProbe:
				{
					TorsionLineProbe torsionLineProbe = (TorsionLineProbe)probe;
					ReferenceTorsionLineProbeDto torsionLineProbeDto = (ReferenceTorsionLineProbeDto)dto;
					// The geometry update is built first and the settings are copied afterwards.
					// With onlyPosition true, the flag becomes updateOnlyPositionKeepL0, so the L0
					// sent from the DTO is not meant to replace the stored one.
					torsionLineProbe.TryUpdateProbe(new TorsionLineProbeParameters(
						l0: torsionLineProbeDto.L0,
						movedReferenceLine: torsionLineProbeDto.Line,
						circularSampleDiameter: torsionLineProbeDto.CircularSampleDiameter,
						innerPointCount: torsionLineProbeDto.InnerPointCount,
						startOffset: torsionLineProbeDto.StartOffset,
						updateOnlyPositionKeepL0: onlyPosition,
						mapper));

					if (!onlyPosition)
					{
						torsionLineProbe.EdgeDetection = torsionLineProbeDto.EdgeDetection.MapEdgeDetectionOptionsDtoToDomain();
						// The axis flag is read from the edge-detection sub-DTO's
						// DetectEdgesAtStart field, not from a field of its own. The EdgeDetection
						// sub-DTO must therefore be non-null whenever onlyPosition is false.
						torsionLineProbe.DetectAxisAtStart = torsionLineProbeDto.EdgeDetection.DetectEdgesAtStart;
						// The DTO field is named ApiTotalLengthOffset, while the probe property is
						// TotalLengthOffset. The same mapping recurs in the line-type branches
						// below.
						torsionLineProbe.TotalLengthOffset = torsionLineProbeDto.ApiTotalLengthOffset;
					}
					break;
				}
				case ProbeType.CrackProbe:
				{

					CrackProbe crackProbe = (CrackProbe)probe;
					ReferenceCrackProbeDto crackProbeDto = (ReferenceCrackProbeDto)dto;
					// The crack branch passes UniformWidth and StartOffset as changed values next
					// to the moved guiding line. All four fields go through TryUpdateProbe, not
					// through direct property writes.
					crackProbe.TryUpdateProbe(new CrackProbeParameters(
						movedGuidingLine: crackProbeDto.GuidingLine,
						lineCount: crackProbeDto.LineCount,
						changedWidth: crackProbeDto.UniformWidth,
						changedOffset: crackProbeDto.StartOffset,
						updateOnlyPositionKeepL0: onlyPosition,
						mapper: mapper));

					if (!onlyPosition)
					{
						// Both the absolute extension thresholds and the strain-percent thresholds
						// are copied whatever the value of UseAbsoluteThreshold, so the probe
						// keeps both sets.
						crackProbe.UseAbsoluteThreshold = crackProbeDto.UseAbsoluteThreshold;
						crackProbe.CrackAbsoluteExtensionStartThreshold = crackProbeDto.CrackAbsoluteExtensionStartThreshold;
						crackProbe.CrackAbsoluteExtensionEndThreshold = crackProbeDto.CrackAbsoluteExtensionEndThreshold;
						crackProbe.CrackStrainStartThresholdPercent = crackProbeDto.CrackStrainStartThresholdPercent;
						crackProbe.CrackStrainEndThresholdPercent = crackProbeDto.CrackStrainEndThresholdPercent;
						crackProbe.InterpolationDegree = crackProbeDto.InterpolationDegree;

						crackProbe.ShowAxialLine = crackProbeDto.ShowAxialLine;
						crackProbe.ShowCrackLine = crackProbeDto.ShowCrackLine;
						crackProbe.ShowWidthLines = crackProbeDto.ShowWidthLines;

						crackProbe.EdgeDetection = crackProbeDto.EdgeDetection.MapEdgeDetectionOptionsDtoToDomain();
						// Detection options are set here explicitly for the crack probe. Only
						// probes that match the LineProbe test above get them from that earlier
						// step.
						crackProbe.ProbeDetectionOptions = crackProbeDto.ProbeDetectionOptions.ProbeDetectionOptionsDtoToDomain();
						crackProbe.DetectEdgesAtStart = crackProbeDto.EdgeDetection.DetectEdgesAtStart;
					}
					break;
				}
				case ProbeType.ExtremeLineProbe:
				{
					ExtremeLineProbe extremeLineProbe = (ExtremeLineProbe)probe;
					ReferenceExtremeLineProbeDto extremeLineProbeDto = (ReferenceExtremeLineProbeDto)dto;
					// L0SegmentCount travels with the direction line and L0 inside the parameters
					// object, so a change in segment count is part of the geometry update.
					extremeLineProbe.TryUpdateProbe(new ExtremeLineProbeParameters(
						l0: extremeLineProbeDto.L0,
						movedDirectionLine: extremeLineProbeDto.DirectionLine,
						l0SegmentCount: extremeLineProbeDto.L0SegmentCount,
						updateOnlyPositionKeepL0: onlyPosition,
						mapper));

					if (!onlyPosition)
					{
						extremeLineProbe.ComputeAllPoints = extremeLineProbeDto.ComputeAllPoints;
						extremeLineProbe.StopTrackingWhenLost = extremeLineProbeDto.StopTrackingWhenLost;
						// The probe's LinearStrainThresholdPercent takes the DTO field named
						// AverageUntilAbsStrainPercentReached, so the two names differ for the
						// same value.
						extremeLineProbe.LinearStrainThresholdPercent = extremeLineProbeDto.AverageUntilAbsStrainPercentReached;

						extremeLineProbe.TensileTrackerOptions = extremeLineProbeDto.TensileTrackerOptions.MapTensileTrackerDtoToDomain();
						extremeLineProbe.ProbeDetectionOptions = extremeLineProbeDto.ProbeDetectionOptions.ProbeDetectionOptionsDtoToDomain();

						extremeLineProbe.ShowStrainDistribution = extremeLineProbeDto.ShowStrainDistribution;
						// EnumUtilities.ConvertTo turns the DTO's scale-type value into the domain
						// MapScaleRangeType. Other branches reach the same conversion through the
						// ConvertTo extension syntax.
						extremeLineProbe.MapScaleRangeType = EnumUtilities.ConvertTo<MapScaleRangeType>(extremeLineProbeDto.ScaleType);
						extremeLineProbe.CustomMinMapValue = extremeLineProbeDto.CustomMinMapValue;
						extremeLineProbe.CustomMaxMapValue = extremeLineProbeDto.CustomMaxMapValue;
						extremeLineProbe.TotalLengthOffset = extremeLineProbeDto.ApiTotalLengthOffset;
					}
					break;
				}
				case ProbeType.RodLineProbe:
				{
					RodLineProbe rodLineProbe = (RodLineProbe)probe;
					ReferenceRodLineProbeDto rodLineProbeDto = (ReferenceRodLineProbeDto)dto;
					// PointsDistance goes into the parameters object here and is also written
					// straight to the probe below when onlyPosition is false. In a full update it
					// is therefore applied twice, in that order.
					rodLineProbe.TryUpdateProbe(new RodLineProbeParameters(
						l0: rodLineProbeDto.L0,
						movedDirectionLine: rodLineProbeDto.DirectionLine,
						l0SegmentCount: rodLineProbeDto.L0SegmentCount,
						pointsDistance: rodLineProbeDto.PointsDistance,
						updateOnlyPositionKeepL0: onlyPosition,
						mapper));

					if (!onlyPosition)
					{
						rodLineProbe.VelocityThresholdPxPerFrame = rodLineProbeDto.VelocityThresholdPxPerFrame;
						rodLineProbe.LinearStrainThresholdPercent = rodLineProbeDto.LinearStrainThresholdPercent;
						rodLineProbe.PointsDistance = rodLineProbeDto.PointsDistance;

						rodLineProbe.ShowStrainDistribution = rodLineProbeDto.ShowStrainDistribution;
						rodLineProbe.MapScaleRangeType = EnumUtilities.ConvertTo<MapScaleRangeType>(rodLineProbeDto.ScaleType);
						rodLineProbe.CustomMinMapValue = rodLineProbeDto.CustomMinMapValue;
						rodLineProbe.CustomMaxMapValue = rodLineProbeDto.CustomMaxMapValue;
						rodLineProbe.TotalLengthOffset = rodLineProbeDto.ApiTotalLengthOffset;
						rodLineProbe.ProbeDetectionOptions = rodLineProbeDto.ProbeDetectionOptions.ProbeDetectionOptionsDtoToDomain();
					}
					break;
				}
				case ProbeType.BendLineProbe:
				{
					BendLineProbe bendLineProbe = (BendLineProbe)probe;
					ReferenceBendLineProbeDto bendLineProbeDto = (ReferenceBendLineProbeDto)dto;
					// InnerPoints are part of the geometry, so an onlyPosition update can still
					// move the inner markers along with the reference line.
					bendLineProbe.TryUpdateProbe(new BendLineProbeParameters(
						l0: bendLineProbeDto.L0,
						movedReferenceLine: bendLineProbeDto.Line,
						innerPoints: bendLineProbeDto.InnerPoints,
						updateOnlyPositionKeepL0: onlyPosition,
						mapper));

					if (!onlyPosition)
					{
						bendLineProbe.AreInnerMarkersMouseEditable = bendLineProbeDto.AreInnerMarkersMouseEditable;
						// ConvertTo maps the DTO segment value type onto ColoredSegmentValueType,
						// and the same conversion serves the scale type and the computation
						// method.
						bendLineProbe.ColoredSegmentValueType = bendLineProbeDto.SegmentValueType.ConvertTo<ColoredSegmentValueType>();

						bendLineProbe.MapScaleRangeType = bendLineProbeDto.ScaleType.ConvertTo<MapScaleRangeType>();
						bendLineProbe.CustomMinMapValue = bendLineProbeDto.CustomMinMapValue;
						bendLineProbe.CustomMaxMapValue = bendLineProbeDto.CustomMaxMapValue;

						bendLineProbe.MaxRadius = bendLineProbeDto.MaxRadius;
						bendLineProbe.ComputationMethod = bendLineProbeDto.ComputationMethod.ConvertTo<BendLineComputationMethod>();
						bendLineProbe.TotalLengthOffset = bendLineProbeDto.ApiTotalLengthOffset;

						bendLineProbe.InitialDeflection = bendLineProbeDto.InitialDeflection;
					}
					break;
				}
				case ProbeType.TransLineProbe:
				{
					TransLineProbe transLineProbe = (TransLineProbe)probe;
					ReferenceTransLineProbeDto transLineProbeDto = (ReferenceTransLineProbeDto)dto;
					// The width lines are passed with the reference line, while UniformWidth and
					// the width-related flags are only copied in a full update.
					transLineProbe.TryUpdateProbe(new TransLineProbeParameters(
						l0: transLineProbeDto.L0,
						movedReferenceLine: transLineProbeDto.Line,
						widthLines: transLineProbeDto.WidthLines,
						updateOnlyPositionKeepL0: onlyPosition,
						mapper));

					if (!onlyPosition)
					{
						transLineProbe.UniformWidth = transLineProbeDto.UniformWidth;
						transLineProbe.IsWidthMaintained = transLineProbeDto.IsWidthMaintained;
						transLineProbe.IsAxialLineTracked = transLineProbeDto.IsAxialLineTracked;
						transLineProbe.AreWidthLinesOverEndPoints = transLineProbeDto.AreWidthLinesOverEndPoints;

						transLineProbe.AdvancedValueLowerStrainThresholdPercent = transLineProbeDto.AdvancedValueLowerStrainThresholdPercent;
						transLineProbe.AdvancedValueUpperStrainThresholdPercent = transLineProbeDto.AdvancedValueUpperStrainThresholdPercent;
						transLineProbe.AdvancedValueSmoothingWindowSize = transLineProbeDto.AdvancedValueSmoothingWindowSize;

						transLineProbe.PrecisionValuePolynomialDegree = transLineProbeDto.PrecisionValuePolynomialDegree;
						transLineProbe.PrecisionValueNumberOfPoints = transLineProbeDto.PrecisionValueNumberOfPoints;
						transLineProbe.PrecisionValueSkipMissingAndBoundaryPoints = transLineProbeDto.PrecisionValueSkipMissingAndBoundaryPoints;

						transLineProbe.AverageUntilAbsStrainPercentReached = transLineProbeDto.AverageUntilAbsStrainPercentReached;
						transLineProbe.EdgeDetection = transLineProbeDto.EdgeDetection.MapEdgeDetectionOptionsDtoToDomain();
						transLineProbe.DetectEdgesAtStart = transLineProbeDto.EdgeDetection.DetectEdgesAtStart;
						transLineProbe.AlignAxialLine = transLineProbeDto.AlignAxialLine;
						transLineProbe.AlignDetectedEdges = transLineProbeDto.AlignDetectedEdges;
						transLineProbe.TotalLengthOffset = transLineProbeDto.ApiTotalLengthOffset;
						transLineProbe.TensileTrackerOptions = transLineProbeDto.TensileTrackerOptions.MapTensileTrackerDtoToDomain();
					}
					break;
				}
				case ProbeType.LineProbe:
				{
					LineProbe lineProbe = (LineProbe)probe;
					ReferenceLineProbeDto lineProbeDto = (ReferenceLineProbeDto)dto;
					// onlyPosition is passed positionally here, unlike the named
					// updateOnlyPositionKeepL0 arguments in the other branches.
					lineProbe.TryUpdateProbe(new LineProbeParameters(
						l0: lineProbeDto.L0,
						movedReferenceLine: lineProbeDto.Line,
						onlyPosition,
						mapper));

					if (!onlyPosition)
					{
						lineProbe.TotalLengthOffset = lineProbeDto.ApiTotalLengthOffset;
					}
					break;
				}
				case ProbeType.AnchorPointProbe:
				{
					AnchorPointProbe pointProbe = (AnchorPointProbe)probe;
					ReferenceAnchorPointProbeDto anchorPointProbeDto = (ReferenceAnchorPointProbeDto)dto;
					// The anchor branch reuses PointProbeParameters with only the moved point. Its
					// Multiplier, Mode and Method are copied only in a full update.
					pointProbe.TryUpdateProbe(new PointProbeParameters(
						movedReferencePoint: anchorPointProbeDto.Point,
						updateOnlyPositionKeepL0: onlyPosition,
						mapper));

					if (!onlyPosition)
					{
						pointProbe.Multiplier = anchorPointProbeDto.Multiplier;
						pointProbe.Mode = EnumUtilities.ConvertTo<MotionRemovalMode>(anchorPointProbeDto.Mode);
						pointProbe.Method = EnumUtilities.ConvertTo<PerspectiveEvaluator.EvaluationMethod>(anchorPointProbeDto.Method);
					}
					break;
				}
				case ProbeType.PointProbe:
				{
					PointProbe pointProbe = (PointProbe)probe;
					ReferencePointProbeDto pointProbeDto = (ReferencePointProbeDto)dto;
					// A plain point probe has no type-specific settings in this branch. In a full
					// update only the alias and computation options written before the switch
					// change.
					pointProbe.TryUpdateProbe(new PointProbeParameters(
						movedReferencePoint: pointProbeDto.Point,
						updateOnlyPositionKeepL0: onlyPosition,
						mapper));
					break;
				}
				case ProbeType.DicAreaProbe:
				{
					DicAreaProbe dicAreaProbe = (DicAreaProbe)probe;
					ReferenceDicAreaProbeDto dicAreaProbeDto = (ReferenceDicAreaProbeDto)dto;
					// The mesh points and triangles are sent together with the world polygon,
					// holes, custom points and mesh-generation settings. All of them reach
					// TryUpdateProbe as one parameters object, even when only the position is
					// meant to change.
					dicAreaProbe.TryUpdateProbe(new DicAreaProbeParameters(
						polygonVertices: dicAreaProbeDto.WorldPolygon,
						customPoints: dicAreaProbeDto.CustomPoints,
						holeVertices: dicAreaProbeDto.WorldHoles,

						meshPoints: dicAreaProbeDto.MeshPoints,
						meshTriangles: dicAreaProbeDto.Triangles,

						approximatePointCount: dicAreaProbeDto.ApproximatePointCount,
						areaMeshType: dicAreaProbeDto.AreaMeshType.ConvertTo<PolygonAreaGeneratorType>(),
						smoothingStepCount: dicAreaProbeDto.SmoothingStepCount,
						updateOnlyPositionKeepL0: onlyPosition,
						mapper: mapper));

					if (!onlyPosition)
					{
						dicAreaProbe.CustomMinMapValue = dicAreaProbeDto.CustomMinMapValue;
						dicAreaProbe.CustomMaxMapValue = dicAreaProbeDto.CustomMaxMapValue;

						dicAreaProbe.MainShape = dicAreaProbeDto.MainShape.ConvertTo<DicAreaPolygonShape>();
						dicAreaProbe.HoleShape = dicAreaProbeDto.HoleShape.ConvertTo<DicAreaPolygonShape>();
						dicAreaProbe.MainEllipsePointCount = dicAreaProbeDto.MainEllipsePointCount;
						dicAreaProbe.HoleEllipsePointCount = dicAreaProbeDto.HoleEllipsePointCount;

						dicAreaProbe.ShowWireframe = dicAreaProbeDto.ShowWireframe;
						dicAreaProbe.ShowContours = dicAreaProbeDto.ShowContours;
						dicAreaProbe.HideColorMap = dicAreaProbeDto.HideColorMap;

						dicAreaProbe.UsesCustomPoints = dicAreaProbeDto.UsesCustomPoints;
						dicAreaProbe.AreGapsFilled = dicAreaProbeDto.AreGapsFilled;
						dicAreaProbe.AveragingPointCount = dicAreaProbeDto.AveragingPointCount;
						dicAreaProbe.MapValueType = dicAreaProbeDto.MapValueType.ConvertTo<MapValueType>();
						dicAreaProbe.MapScaleRangeType = dicAreaProbeDto.MapScaleRangeType.ConvertTo<MapScaleRangeType>();
						// The tensor type is converted by MethodAssembler.TensorTypeDtoToDomain
						// rather than by a generic enum conversion.
						dicAreaProbe.TensorType = MethodAssembler.TensorTypeDtoToDomain(dicAreaProbeDto.TensorType);

						// The color scale enum is written with its full namespace to pick the
						// settings-domain DicAreaColorScaleType.
						dicAreaProbe.ColorScaleType = dicAreaProbeDto.ColorScaleType.ConvertTo<Privenex.Domain.Settings.DicAreaColorScaleType>();
						dicAreaProbe.DiscreteColorScaleSteps = dicAreaProbeDto.DiscreteColorScaleSteps;
						dicAreaProbe.ScaleIsVertical = dicAreaProbeDto.ScaleIsVertical;
						dicAreaProbe.ScaleWindowRelativePosition = dicAreaProbeDto.ScaleWindowRelativePosition;

						dicAreaProbe.RegressionType = dicAreaProbeDto.RegressionType.ConvertTo<RobustRegressionType>();
						dicAreaProbe.DetectedPointSpacingPx = dicAreaProbeDto.DetectedPointSpacingPx;
						dicAreaProbe.PatternQuality = dicAreaProbeDto.PatternQuality;
						dicAreaProbe.ClusteringFactor = dicAreaProbeDto.ClusteringFactor;
						dicAreaProbe.MaximumBoundaryDistancePx = dicAreaProbeDto.MaximumBoundaryDistancePx;
						dicAreaProbe.DetectionMode = dicAreaProbeDto.DetectionMode.ConvertTo<MeshDetectionMode>();
					}
					break;
				}
				case ProbeType.NetProbe:
				{
					NetProbe netProbe = (NetProbe)probe;
					ReferenceNetProbeDto netProbeDto = (ReferenceNetProbeDto)dto;
					// The net geometry is carried by the node list plus EdgeNodeIndices. The
					// indices point into that node list, so both are passed together.
					netProbe.TryUpdateProbe(new NetProbeParameters(
						nodes: netProbeDto.Nodes,
						edgeNodeIndices: netProbeDto.EdgeNodeIndices,
						updateOnlyPositionKeepL0: onlyPosition,
						mapper: mapper));

					if (!onlyPosition)
					{
						netProbe.ColoredEdgeValueType = netProbeDto.EdgeValueType.ConvertTo<ColoredSegmentValueType>();
						netProbe.MapScaleRangeType = netProbeDto.ScaleType.ConvertTo<MapScaleRangeType>();
						netProbe.CustomMinMapValue = netProbeDto.CustomMinMapValue;
						netProbe.CustomMaxMapValue = netProbeDto.CustomMaxMapValue;
					}
					break;
				}
				case ProbeType.RosetteProbe:
				{
					RosetteProbe rosetteProbe = (RosetteProbe)probe;
					ReferenceRosetteProbeDto rosetteProbeDto = (ReferenceRosetteProbeDto)dto;
					// Only the center point counts as position for a rosette. Radius, ring and
					// radial counts and circle detection are copied afterwards, and only in a full
					// update.
					rosetteProbe.TryUpdateProbe(new RosetteProbeParameters(
						movedCenterPoint: rosetteProbeDto.CenterPoint,
						onlyPosition,
						mapper));

					if (!onlyPosition)
					{
						rosetteProbe.RosetteRadius = rosetteProbeDto.RosetteRadius;
						rosetteProbe.RadialsCount = rosetteProbeDto.RadialsCount;
						rosetteProbe.RingCount = rosetteProbeDto.RingCount;
						rosetteProbe.RingGradient = rosetteProbeDto.RingGradient;
						rosetteProbe.InnerRadius = rosetteProbeDto.InnerRadius;
						rosetteProbe.CircleDetectionOptions = rosetteProbeDto.CircleDetectionOptions.CircleDetectionOptionsDtoToDomain();
					}
					break;
				}
				case ProbeType.ValsaBexoolProbe:
				{
					ValsaBexoolProbe valsaBexoolProbe = (ValsaBexoolProbe)probe;
					ReferenceValsaBexoolProbeDto valsaBexoolProbeDto = (ReferenceValsaBexoolProbeDto)dto;
					// The control points are the only geometry passed for this probe type. Width,
					// Length, angle and the primary point index follow only in a full update.
					valsaBexoolProbe.TryUpdateProbe(new ValsaBexoolProbeParameters(
						controlPoints: valsaBexoolProbeDto.ControlPoints,
						updateOnlyPositionKeepL0: onlyPosition,
						mapper));

					if (!onlyPosition)
					{
						valsaBexoolProbe.Width = valsaBexoolProbeDto.Width;
						valsaBexoolProbe.Length = valsaBexoolProbeDto.Length;
						valsaBexoolProbe.GammaAngleDeg = valsaBexoolProbeDto.GammaAngleDeg;
						valsaBexoolProbe.TryOptimize = valsaBexoolProbeDto.TryOptimize;
						valsaBexoolProbe.PrimaryPointIndex = valsaBexoolProbeDto.PrimaryPointIndex;
					}
					break;
				}
				// None marks a probe whose type was never set; it throws
				// InvalidOperationException after the alias and options above may already have
				// been changed.
				case ProbeType.None:
					throw new InvalidOperationException($"Probe type not initialized: {probe}");
				// Any other enum value throws ArgumentOutOfRangeException. As with None, the alias
				// and options may already have been written when a full update reaches this point.
				default:
					throw new ArgumentOutOfRangeException(nameof(probe));
			}
		}
	}
}
