/*
 * Holds a WPF triangle mesh: positions, triangle indices, and optional texture coordinates for an
 * image overlay and a map overlay, with a material and visibility flag for each overlay. Update
 * and UpdateTriangles check the input first. They then set each affected collection property to
 * null, copy the new data into the same collection objects, and assign those objects back, so
 * listeners see a null followed by the refilled collection. An overlay reads as visible only when
 * its flag is set, its coordinates are non-empty and its material exists, so the coordinate and
 * material setters also announce the matching visibility property. Clear empties the collections
 * in place without reassigning them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.ComponentModel;

namespace HelixHelper.ViewModels
{
    public class MeshGeometryVm : IMeshGeometry, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Only the requested switch; the getter further requires coordinates and a material before
        /// reporting true.
        /// </summary>
        private bool _imageMeshGeometryVisible = true;
        private bool _mapMeshGeometryVisible = true;

        /// <summary>
        /// These collection instances stay in use: Update and UpdateTriangles null the properties
        /// only briefly and then reassign the same objects.
        /// </summary>
        private Point3DCollection _positions = new Point3DCollection();
        private Int32Collection _triangleIndices = new Int32Collection();
        private PointCollection _imageTextureCoordinates = new PointCollection();
        private PointCollection _mapTextureCoordinates = new PointCollection();
        private Material _imageMaterial;
        private Material _mapMaterial;

        #endregion

        #region Properties

        public Point3DCollection Positions
        {
            get => _positions;
            private set
            {
                // Because Update assigns null and then the original instance, both assignments
                // pass this check and raise notifications even though the final instance is
                // unchanged.
                if (Equals(_positions, value)) return;
                _positions = value;
                OnPropertyChanged();
            }
        }

        public Int32Collection TriangleIndices
        {
            get => _triangleIndices;
            private set
            {
                if (Equals(_triangleIndices, value)) return;
                _triangleIndices = value;
                OnPropertyChanged();
            }
        }

        public PointCollection ImageTextureCoordinates
        {
            get => _imageTextureCoordinates;
            private set
            {
                if (Equals(_imageTextureCoordinates, value)) return;
                _imageTextureCoordinates = value;
                // Visibility depends on the coordinate count, so it is announced along with the
                // coordinates.
                OnPropertyChanged(nameof(ImageMeshGeometryVisible));
                OnPropertyChanged();
            }
        }

        public Material ImageMaterial
        {
            get => _imageMaterial;
            set
            {
                if (Equals(_imageMaterial, value)) return;
                _imageMaterial = value;
                OnPropertyChanged(nameof(ImageMeshGeometryVisible));
                OnPropertyChanged();
            }
        }

        public bool ImageMeshGeometryVisible
        {
            // A null collection makes the lifted comparison null > 0 false, so visibility reads
            // false instead of throwing, as it does while Update has the coordinates nulled.
            get => _imageMeshGeometryVisible && ImageTextureCoordinates?.Count > 0 && ImageMaterial != null;
            set
            {
                // Compares the stored flag, not the computed getter, so setting true while
                // coordinates are missing still stores and announces it.
                if (_imageMeshGeometryVisible == value) return;
                _imageMeshGeometryVisible = value;
                OnPropertyChanged();
            }
        }

        public PointCollection MapTextureCoordinates
        {
            get => _mapTextureCoordinates;
            private set
            {
                if (Equals(_mapTextureCoordinates, value)) return;
                _mapTextureCoordinates = value;
                OnPropertyChanged(nameof(MapMeshGeometryVisible));
                OnPropertyChanged();
            }
        }

        public Material MapMaterial
        {
            get => _mapMaterial;
            set
            {
                if (Equals(_mapMaterial, value)) return;
                _mapMaterial = value;
                OnPropertyChanged(nameof(MapMeshGeometryVisible));
                OnPropertyChanged();
            }
        }

        public bool MapMeshGeometryVisible
        {
            // Same rule as the image overlay: the flag, non-empty coordinates and a material must
            // all hold.
            get => _mapMeshGeometryVisible && MapTextureCoordinates?.Count > 0 && MapMaterial != null;
            set
            {
                if (_mapMeshGeometryVisible == value) return;
                _mapMeshGeometryVisible = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates mesh geometry while reusing collections.
        /// </summary>
        /// <param name="newPositions">The new positions.</param>
        /// <param name="newTriangleIndices">The new triangle indices.</param>
        /// <param name="newImageTextureCoordinates">The new texture coordinates for overlaying image (optional).</param>
        /// <param name="newMapTextureCoordinates">The new texture coordinates for overlaying maps (optional).</param>
        /// <remarks>
        /// At each call the all event handlers are removed by assigning null to the properties.
        /// This is required, because sometimes stack overflow exceptions might occur in the WPF library.
        /// The old triangle indices collection is reused to prevent additional collection expansions,
        /// if possible.
        /// </remarks>
        public void Update(IReadOnlyList<Point3D> newPositions, IReadOnlyList<int> newTriangleIndices,
            IReadOnlyList<Point> newImageTextureCoordinates, IReadOnlyList<Point> newMapTextureCoordinates)
        {
            // All checks run before any collection is touched, so a rejected call leaves the mesh
            // as it was.
            if (newPositions == null)
                throw new ArgumentNullException(nameof(newPositions));

            if (newTriangleIndices == null)
                throw new ArgumentNullException(nameof(newTriangleIndices));

            // Indices come in triples, one per triangle; for example, 7 indices leave remainder 1
            // and throw.
            if (newTriangleIndices.Count % 3 > 0)
                throw new ArgumentException("The provided triangle indices have an invalid count.",
                    nameof(newTriangleIndices));

            // Null or empty coordinates mean no image overlay; otherwise there must be one per
            // position, so 4 positions with 3 coordinates throw.
            if (newImageTextureCoordinates?.Count > 0 && newPositions.Count != newImageTextureCoordinates.Count)
                throw new ArgumentException("The provided image texture coordinates have an invalid count.",
                    nameof(newImageTextureCoordinates));

            // Same rule for the map overlay, checked independently of the image overlay.
            if (newMapTextureCoordinates?.Count > 0 && newPositions.Count != newMapTextureCoordinates.Count)
                throw new ArgumentException("The provided map texture coordinates have an invalid count.",
                    nameof(newMapTextureCoordinates));

            // grab existing collections
            var currentPositions = Positions;
            // The locals keep the instances alive while the properties are set to null below.
            var currentTriangleIndices = TriangleIndices;
            var currentImageTextureCoordinates = ImageTextureCoordinates;
            var currentMapTextureCoordinates = MapTextureCoordinates;

            // remove current property change listeners
            Positions = null;
            // While these are null, both visibility getters read false because their coordinates
            // are null.
            TriangleIndices = null;
            ImageTextureCoordinates = null;
            MapTextureCoordinates = null;

            // update mesh collections
            UpdateCollection(currentPositions, newPositions);
            // A null source, allowed for either texture set, clears the destination, which turns
            // that overlay off.
            UpdateCollection(currentTriangleIndices, newTriangleIndices);
            UpdateCollection(currentImageTextureCoordinates, newImageTextureCoordinates);
            UpdateCollection(currentMapTextureCoordinates, newMapTextureCoordinates);

            // update mesh properties
            Positions = currentPositions;
            // Reassigning raises a notification per property, and the coordinate setters also
            // raise the visibility flags, now computed from the refilled data.
            TriangleIndices = currentTriangleIndices;
            ImageTextureCoordinates = currentImageTextureCoordinates;
            MapTextureCoordinates = currentMapTextureCoordinates;
        }

        /// <summary>
        /// Just update the triangle indices.
        /// </summary>
        /// <param name="newTriangleIndices">The new triangle indices.</param>
        public void UpdateTriangles(IReadOnlyList<int> newTriangleIndices)
        {
            if (newTriangleIndices == null)
                throw new ArgumentNullException(nameof(newTriangleIndices));

            // Uses the same detach, refill and reattach sequence as Update, but only for indices;
            // positions and texture coordinates keep their content.
            var currentTriangleIndices = TriangleIndices;
            TriangleIndices = null;
            UpdateCollection(currentTriangleIndices, newTriangleIndices);
            TriangleIndices = currentTriangleIndices;
        }

        /// <summary>
        /// Clears this mesh geometry.
        /// </summary>
        public void Clear()
        {
            // Clears in place without the null detach used by Update, so no collection property is
            // announced; only the two visibility flags are raised, and they now read false.
            Positions?.Clear();
            TriangleIndices?.Clear();
            ImageTextureCoordinates?.Clear();
            MapTextureCoordinates?.Clear();

            OnPropertyChanged(nameof(ImageMeshGeometryVisible));
            OnPropertyChanged(nameof(MapMeshGeometryVisible));
        }

        /// <summary>
        /// Copies source into destination while keeping the destination object: shared slots are
        /// overwritten, extra source items appended, and surplus destination items removed from the
        /// end.
        /// </summary>
        private static void UpdateCollection<T>(IList<T> destination, IReadOnlyList<T> source)
        {
            if (destination == null)
                throw new ArgumentNullException(nameof(destination));

            if (source == null)
            {
                destination.Clear();
                return;
            }

            // Example: destination 5 and source 3 overwrite slots 0..2 then remove 4 and 3;
            // destination 2 and source 4 overwrite 0..1 then add 2 and 3.
            for (var i = 0; i < destination.Count && i < source.Count; i++)
                destination[i] = source[i];

            // add additional points (if any)
            for (var i = destination.Count; i < source.Count; i++)
                destination.Add(source[i]);

            // remove left over points (if any)
            for (var i = destination.Count - 1; i >= source.Count; i--)
                destination.RemoveAt(i);
        }

        #endregion

        #region PropertyChange Handling

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged" /> event directly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional makes raising a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
