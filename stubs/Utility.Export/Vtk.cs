// Stand-in for Utility.Export, which no registry here serves: writes meshes as legacy VTK polydata files (ASCII or big-endian binary).
using System.Globalization;
using System.Text;
using Utility.Export.Common;

namespace Utility.Export.Vtk
{
    public interface IVtkWriter : IDisposable
    {
        bool IsBinary { get; }
        void WriteLine(string text);
        void WriteNumbers(IEnumerable<float> values, int perLine);
        void WriteIntegers(IEnumerable<int> values, int perLine);
    }

    public sealed class VtkAsciiWriter : IVtkWriter
    {
        private readonly StreamWriter _writer;

        private VtkAsciiWriter(Stream stream, bool disposeStream) { _writer = new StreamWriter(stream, new UTF8Encoding(false), 65536, !disposeStream); }

        public static VtkAsciiWriter Create(Stream stream, bool disposeStream) => new VtkAsciiWriter(stream, disposeStream);

        public bool IsBinary => false;
        public void WriteLine(string text) => _writer.Write(text + "\n");

        public void WriteNumbers(IEnumerable<float> values, int perLine) =>
            WriteChunks(values.Select(v => float.IsNaN(v) ? "nan" : v.ToString("R", CultureInfo.InvariantCulture)), perLine);

        public void WriteIntegers(IEnumerable<int> values, int perLine) =>
            WriteChunks(values.Select(v => v.ToString(CultureInfo.InvariantCulture)), perLine);

        private void WriteChunks(IEnumerable<string> items, int perLine)
        {
            foreach (var chunk in items.Chunk(Math.Max(1, perLine))) WriteLine(string.Join(" ", chunk));
        }

        public void Dispose() => _writer.Dispose();
    }

    public sealed class VtkBinaryWriter : IVtkWriter
    {
        private readonly Stream _stream;
        private readonly bool _disposeStream;

        private VtkBinaryWriter(Stream stream, bool disposeStream) { _stream = stream; _disposeStream = disposeStream; }

        public static VtkBinaryWriter Create(Stream stream, bool disposeStream) => new VtkBinaryWriter(stream, disposeStream);

        public bool IsBinary => true;
        public void WriteLine(string text) => _stream.Write(Encoding.ASCII.GetBytes(text + "\n"));

        public void WriteNumbers(IEnumerable<float> values, int perLine)
        {
            var b = new byte[4];
            foreach (var v in values) { System.Buffers.Binary.BinaryPrimitives.WriteSingleBigEndian(b, v); _stream.Write(b); }
            WriteLine("");
        }

        public void WriteIntegers(IEnumerable<int> values, int perLine)
        {
            var b = new byte[4];
            foreach (var v in values) { System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(b, v); _stream.Write(b); }
            WriteLine("");
        }

        public void Dispose()
        {
            _stream.Flush();
            if (_disposeStream) _stream.Dispose();
        }
    }

    public static class VtkFileSequence
    {
        public static string GetFileName(string prefix, int sequenceNumber) => $"{prefix}_{sequenceNumber:D6}.vtk";
    }

    /// <summary>Writes a POLYDATA data set: points, lines or polygons, then POINT_DATA attributes.</summary>
    public class VtkExporter : IFloatDataMeshExporter
    {
        private readonly IVtkWriter _writer;
        private int _vertexCount;
        private bool _pointDataStarted;

        public VtkExporter(IVtkWriter writer) { _writer = writer; }

        public void ExportMesh(string title, double? timeStampSeconds, IReadOnlyList<Vertex3D> vertices, IndexedShapeKind kind, IReadOnlyList<IndexedShape> shapes)
        {
            _vertexCount = vertices.Count;
            _writer.WriteLine("# vtk DataFile Version 3.0");
            _writer.WriteLine(timeStampSeconds is { } t ? $"{title} t={t.ToString("R", CultureInfo.InvariantCulture)}" : title);
            _writer.WriteLine(_writer.IsBinary ? "BINARY" : "ASCII");
            _writer.WriteLine("DATASET POLYDATA");
            _writer.WriteLine($"POINTS {vertices.Count} float");
            _writer.WriteNumbers(vertices.SelectMany(v => v == null ? new[] { 0f, 0f, 0f } : new[] { (float)v.X, (float)v.Y, (float)v.Z }), 3);
            if (kind != IndexedShapeKind.Vertices && shapes.Count > 0)
            {
                _writer.WriteLine($"{(kind == IndexedShapeKind.LineStrip ? "LINES" : "POLYGONS")} {shapes.Count} {shapes.Sum(s => s.Indices.Count + 1)}");
                _writer.WriteIntegers(shapes.SelectMany(s => s.Indices.Prepend(s.Indices.Count)), int.MaxValue);
            }
        }

        public void WriteScalars(string name, IReadOnlyList<double?> values)
        {
            StartPointData();
            _writer.WriteLine($"SCALARS {Name(name)} float 1");
            _writer.WriteLine("LOOKUP_TABLE default");
            _writer.WriteNumbers(values.Select(v => (float)(v ?? double.NaN)), 1);
        }

        public void WriteTexCoords(string name, IReadOnlyList<Vertex2D> texCoords)
        {
            StartPointData();
            _writer.WriteLine($"TEXTURE_COORDINATES {Name(name)} 2 float");
            _writer.WriteNumbers(texCoords.SelectMany(v => v == null ? new[] { float.NaN, float.NaN } : new[] { (float)v.X, (float)v.Y }), 2);
        }

        public void WriteVectors(string name, IReadOnlyList<Vector3D> vectors)
        {
            StartPointData();
            _writer.WriteLine($"VECTORS {Name(name)} float");
            _writer.WriteNumbers(vectors.SelectMany(v => v == null ? new[] { float.NaN, float.NaN, float.NaN } : new[] { (float)v.X, (float)v.Y, (float)v.Z }), 3);
        }

        public void WriteTensors(string name, IReadOnlyList<Tensor3D> tensors)
        {
            StartPointData();
            _writer.WriteLine($"TENSORS {Name(name)} float");
            _writer.WriteNumbers(tensors.SelectMany(t => t == null ? Enumerable.Repeat(float.NaN, 9) : t.Values.Select(v => (float)v)), 3);
        }

        private void StartPointData()
        {
            if (_pointDataStarted) return;
            _pointDataStarted = true;
            _writer.WriteLine($"POINT_DATA {_vertexCount}");
        }

        private static string Name(string name) => name.Replace(' ', '_');
    }
}
