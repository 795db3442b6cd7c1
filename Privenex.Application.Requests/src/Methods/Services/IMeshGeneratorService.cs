/*
 * Contract for building polygon area mesh results from 3D polygon outline points. One overload
 * takes an approximate point count, a mesh type and a smoothing step count. The other takes
 * caller-supplied custom points instead.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;

namespace Privenex.Application.Requests.Methods.Services;

public interface IMeshGeneratorService
{
	PolygonAreaResults CreateMesh(
		int approxPointCount,
		IReadOnlyList<Point3D> polygonPoints,
		DicAreaMeshTypeDto type,
		int smoothingStepCount
	);

	PolygonAreaResults CreateMesh(
		IReadOnlyCollection<Point3D> polygonPoints,
		IReadOnlyCollection<Point3D> customPoints
	);
}
