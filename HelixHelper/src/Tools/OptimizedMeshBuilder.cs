/*
 * Builds an indexed triangle mesh from vertices supplied one triangle corner at a time, merging
 * repeated source points so each one is stored only once. AddNode records a triangle index on
 * every call, but it appends a position, plus optional image and value texture coordinates, only
 * the first time a source index is seen. Commit then pads the coordinate lists with two
 * range-spanning entries and passes all four lists to the target geometry. Every AddNode call must
 * therefore come before Commit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using HelixHelper.Extensions;
using HelixHelper.ViewModels;
using GalriNor.Types.Geometry;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace HelixHelper.Tools
{
    public class OptimizedMeshBuilder
    {
        /// <summary>
        /// The position list and the two texture coordinate lists stay index-aligned: entry k of
        /// each belongs to the same output vertex.
        /// </summary>
        private readonly List<Point3D> _positions;
        private readonly List<Point> _imageTextureCoordinates;
        private readonly List<Point> _mapTextureCoordinates;
        private readonly List<int> _triangleIndices = new List<int>();
        /// <summary>
        /// Maps a caller's source point index to that point's slot in _positions.
        /// </summary>
        private readonly Dictionary<int, int> _indexLookupTable;

        private readonly Size2I? _imageSize;
        private readonly double? _mapValueMin;
        private readonly double? _mapValueMax;


        public OptimizedMeshBuilder(Size2I? imageSize, double? mapValueMin, double? mapValueMax, int estimatedPointCount)
        {
            // The extra 2 capacity leaves room for the two range points that Commit appends.
            _positions = new List<Point3D>(estimatedPointCount + 2);
            // A null list means this kind of texture coordinate is not produced, and it reaches
            // the geometry as null.
            _imageTextureCoordinates = imageSize != null ? new List<Point>(estimatedPointCount + 2) : null;
            _mapTextureCoordinates = (mapValueMin != null && mapValueMax != null) ? new List<Point>(estimatedPointCount + 2) : null;
            _indexLookupTable = new Dictionary<int, int>(estimatedPointCount);
            _imageSize = imageSize;
            _mapValueMin = mapValueMin;
            _mapValueMax = mapValueMax;
        }


        /// <summary>
        /// Example: source indices 7, 8, 9 followed by 9, 8, 10 give four positions and triangle
        /// indices 0, 1, 2, 2, 1, 3.
        /// </summary>
        public void AddNode(int srcPointIndex, GalriNor.Types.Geometry.Point3D worldPosition, Point2D cameraPosition, double? mapValue)
        {
            if (mapValue != null)
            {
                // A map value is only accepted when both bounds were given at construction, since
                // otherwise no list exists to hold it.
                if (_mapValueMin == null || _mapValueMax == null)
                    throw new ArgumentException("The mesh builder was not created to handle value mapping.", nameof(mapValue));
            }

            // Determining the resulting index of the point, and managing the lookup table

            if (_indexLookupTable.TryGetValue(srcPointIndex, out var dstPointIndex))
            {
                // The point was already processed - just saving its final index in the triangle indices collection
                _triangleIndices.Add(dstPointIndex);
                return;
            }

            // Registering a new point in the final array
            var newPointIndex = _positions.Count;
            // The new index equals the count before the add, so it is the slot the position is
            // about to take.
            _indexLookupTable[srcPointIndex] = newPointIndex;

            // Setting the node position
            var position = worldPosition.ToMPoint3D();
            _positions.Add(position);
            _triangleIndices.Add(newPointIndex);

            // Preparing image texture coordinates (if any)
            if (_imageSize != null && _imageTextureCoordinates != null)
            {
                // Setting the texture coordinates
                var textureCoordinates = cameraPosition.ToImageTextureMPoint(_imageSize.Value);
                _imageTextureCoordinates.Add(textureCoordinates);
            }

            // Preparing map value texture coordinates (if any)
            if (mapValue != null && _mapValueMin != null && _mapValueMax != null && _mapTextureCoordinates != null)
            {
                // The value must be correctly clipped, so that the texture works well
                var clippedValue = Math.Min(Math.Max(mapValue.Value, _mapValueMin.Value), _mapValueMax.Value);
                var textureCoordinates = new Point(clippedValue, clippedValue);

                _mapTextureCoordinates.Add(textureCoordinates);
            }
        }

        public void Commit(IMeshGeometry meshGeometry)
        {
            if (meshGeometry == null)
                throw new ArgumentNullException(nameof(meshGeometry));

            if (_positions.Count > 0)
            {
                // The extra points are added only when some texture list exists and at least one
                // real position is there to copy.
                if (_imageTextureCoordinates != null || _mapTextureCoordinates != null)
                {
                    // Adding 2 extra points that span the full texture coordinate range
                    _positions.Add(_positions[0]);
                    _positions.Add(_positions[0]);

                    if (_imageTextureCoordinates != null)
                    {
                        _imageTextureCoordinates.Add(new Point(0, 0));
                        _imageTextureCoordinates.Add(new Point(1, 1));
                    }

                    if (_mapValueMin != null && _mapValueMax != null && _mapTextureCoordinates != null)
                    {
                        // The min and max entries mirror the (0,0) and (1,1) pair used for the
                        // image, so the value range is pinned at both ends.
                        _mapTextureCoordinates.Add(new Point(_mapValueMin.Value, _mapValueMin.Value));
                        _mapTextureCoordinates.Add(new Point(_mapValueMax.Value, _mapValueMax.Value));
                    }
                }
            }


            // Saving the result
            meshGeometry.Update(_positions, _triangleIndices, _imageTextureCoordinates, _mapTextureCoordinates);
        }
    }
}
