/*
 * Describes a DIC area probe for transfer: the base id, computed value types and computation
 * options, plus mesh, smoothing, regression, colour-map, scale and detection settings. The
 * constructor fixes Type to DicArea and gives all five geometry collections an empty list, so
 * readers can enumerate them without null checks until a setter replaces one. All other properties
 * are settable and start at their type defaults.
 */
using Privenex.Application.Requests.Settings.Dtos;
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;
using System;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos;

public class ReferenceDicAreaProbeDto : ReferenceProbeDto
{
	public ReferenceDicAreaProbeDto(
		string id,
		IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes,
		PointComputationOptionsDto computationOptions)
		: base(id, computedValueTypes, computationOptions)
	{
		// Type is set here, not passed to the base, so each instance reports DicArea from
		// construction on.
		Type = ProbeTypeDto.DicArea;

		// Empty lists rather than null: a new probe has no polygon, custom points, holes, mesh
		// points or triangles until they are assigned.
		WorldPolygon = new List<Point3D>();
		CustomPoints = new List<Point3D>();
		WorldHoles = new List<IReadOnlyList<Point3D>>();
		MeshPoints = new List<Point3D>();
		Triangles = new List<PlaneIndexedTriangle>();
	}

	public int ApproximatePointCount { get; set; }
	public DicAreaMeshTypeDto AreaMeshType { get; set; }
	public int SmoothingStepCount { get; set; }
	public TensorTypeDto TensorType { get; set; }
	public bool AreGapsFilled { get; set; }
	public int AveragingPointCount { get; set; }
	public DicAreaRegressionTypeDto RegressionType { get; set; }
	public DicMapValueTypeDto MapValueType { get; set; }
	/// <summary>
	/// The custom minimum and maximum are plain doubles; nothing here checks that the minimum is
	/// below the maximum.
	/// </summary>
	public double CustomMinMapValue { get; set; }
	public double CustomMaxMapValue { get; set; }
	public MapScaleRangeTypeDto MapScaleRangeType { get; set; }
	public DicAreaPolygonShapeDto MainShape { get; set; }
	public DicAreaPolygonShapeDto HoleShape { get; set; }
	public int MainEllipsePointCount { get; set; }
	public int HoleEllipsePointCount { get; set; }

	public bool ShowWireframe { get; set; }
	public bool ShowContours { get; set; }
	public bool HideColorMap { get; set; }

	/// <summary>
	/// This is the flag named in the CustomPoints doc comment; nothing in this class keeps the flag
	/// and that list in step.
	/// </summary>
	public bool UsesCustomPoints { get; set; }

	/// <summary>
	/// World polygon.
	/// </summary>
	public IReadOnlyList<Point3D> WorldPolygon { get; set; }

	/// <summary>
	/// Custom probe points (when <see cref="UsesCustomPoints"/> is true).
	/// </summary>
	public IReadOnlyList<Point3D> CustomPoints { get; set; }

	/// <summary>
	/// World hole polygons.
	/// </summary>
	public IReadOnlyList<IReadOnlyList<Point3D>> WorldHoles { get; set; }

	/// <summary>
	/// Mesh points of the probe (vertices).
	/// </summary>
	public IReadOnlyList<Point3D> MeshPoints { get; set; }

	/// <summary>
	/// Plane-indexed triangles.
	/// </summary>
	public IReadOnlyList<PlaneIndexedTriangle> Triangles { get; set; }

	public Settings.Dtos.DicAreaColorScaleTypeDto ColorScaleType { get; set; }
	public int DiscreteColorScaleSteps { get; set; }
	public bool ScaleIsVertical { get; set; }
	/// <summary>
	/// Nullable, so null means that no relative scale position is stored, which is distinct from a
	/// stored position at the origin.
	/// </summary>
	public Point2D? ScaleWindowRelativePosition { get; set; }

	/// <summary>
	/// The Px suffix marks values counted in pixels, as with MaximumBoundaryDistancePx below.
	/// </summary>
	public int DetectedPointSpacingPx { get; set; }

	public double PatternQuality { get; set; }
	public double ClusteringFactor { get; set; }
	public int MaximumBoundaryDistancePx { get; set; }
	public DicAreaMeshDetectionModeDto DetectionMode { get; set; }
}
