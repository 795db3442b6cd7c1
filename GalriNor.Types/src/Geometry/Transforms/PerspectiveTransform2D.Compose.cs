using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
    public readonly partial struct PerspectiveTransform2D
    {
        /// <summary>
        /// Constructs the transformation from the three columns of its matrix.
        /// </summary>
        public PerspectiveTransform2D(Vector3D xCol, Vector3D yCol, Vector3D zCol)
            : this(new Mat3D(xCol, yCol, zCol))
        {
        }

        /// <summary>
        /// The transformation that applies <paramref name="other"/> first and then this one.
        /// </summary>
        [Pure]
        public PerspectiveTransform2D Compose(in PerspectiveTransform2D other) => new(Mat3 * other.Mat3);
    }
}
