/*
 * Passes mesh requests to the injected layout service. The first overload converts the DTO mesh
 * type to the generator type before delegating. Both overloads return the service's
 * PolygonAreaResults unchanged.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Utils.Common.Extensions;
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;
using WpfCanvas.ProbeServices;

namespace Privenex.Application.Methods.Services
{
    public class MeshGeneratorService : IMeshGeneratorService
    {
        private readonly IDicAreaLayoutService _layoutService;

        public MeshGeneratorService(IDicAreaLayoutService layoutService)
        {
            // A null dependency fails at construction rather than at the first mesh request.
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
        }

        public PolygonAreaResults CreateMesh(int approxPointCount, IReadOnlyList<Point3D> polygonPoints,
            DicAreaMeshTypeDto meshTypeDto, int smoothingStepCount)
        {
            // The layout service takes PolygonAreaGeneratorType, so the DTO value is converted
            // first. The other arguments pass through as given.
            var polyAreaType = meshTypeDto.ConvertTo<PolygonAreaGeneratorType>();
            return _layoutService.CreateMesh(approxPointCount, polygonPoints, polyAreaType, smoothingStepCount);
        }

        /// <summary>
        /// This overload uses caller-supplied points instead of an approximate count, and nothing
        /// is converted.
        /// </summary>
        public PolygonAreaResults CreateMesh(IReadOnlyCollection<Point3D> polygonPoints, IReadOnlyCollection<Point3D> customPoints)
        {
            return _layoutService.CreateMesh(polygonPoints, customPoints);
        }
    }
}
