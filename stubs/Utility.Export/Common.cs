// Stand-in for Utility.Export, which no registry here serves: the mesh data types and the exporter contract of the VTK writers.
namespace Utility.Export.Common
{
    public class Vertex2D
    {
        public Vertex2D(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public class Vertex3D
    {
        public Vertex3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class Vector3D : Vertex3D
    {
        public Vector3D(double x, double y, double z) : base(x, y, z) { }
    }

    /// <summary>A 3x3 tensor, row by row.</summary>
    public class Tensor3D
    {
        public Tensor3D(double xx, double xy, double xz, double yx, double yy, double yz, double zx, double zy, double zz) =>
            Values = new[] { xx, xy, xz, yx, yy, yz, zx, zy, zz };

        public IReadOnlyList<double> Values { get; }
    }

    public enum IndexedShapeKind { Vertices, LineStrip, Polygons }

    /// <summary>One line strip or polygon, by vertex indices.</summary>
    public class IndexedShape
    {
        public IndexedShape(IReadOnlyList<int> indices) { Indices = indices; }
        public IReadOnlyList<int> Indices { get; }
    }

    /// <summary>Writes one mesh and then data attached to its vertices; missing entries are written as NaN (zero for positions).</summary>
    public interface IFloatDataMeshExporter
    {
        void ExportMesh(string title, double? timeStampSeconds, IReadOnlyList<Vertex3D> vertices, IndexedShapeKind kind, IReadOnlyList<IndexedShape> shapes);
        void WriteScalars(string name, IReadOnlyList<double?> values);
        void WriteTexCoords(string name, IReadOnlyList<Vertex2D> texCoords);
        void WriteVectors(string name, IReadOnlyList<Vector3D> vectors);
        void WriteTensors(string name, IReadOnlyList<Tensor3D> tensors);
    }
}
