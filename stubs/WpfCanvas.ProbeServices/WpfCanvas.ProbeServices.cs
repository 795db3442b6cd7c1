// Stand-in for WpfCanvas.ProbeServices, which no registry here serves: the probe layout contracts (point placement along lines, width lines, rosettes, area meshes).
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.PolygonArea;

namespace WpfCanvas.ProbeServices
{
    public enum PolygonShape { Rectangle, CircumscribedEllipse, InscribedEllipse, Free }

    /// <summary>Any per-probe layout service.</summary>
    public interface IProbeLayoutService { }

    public interface IPolyLineLayoutService : IProbeLayoutService
    {
        /// <summary>Inner points dividing the line into equal parts, bowed sideways by the deflection at the middle.</summary>
        IReadOnlyList<Point3D> GetDivisionPoints(Line3D referenceLine, int innerPointsCount, double initialDeflection);
    }

    public interface IBendLineLayoutService : IPolyLineLayoutService { }

    public interface ITorsionLineLayoutService : IPolyLineLayoutService { }

    public interface IExtremeLineLayoutService : IProbeLayoutService
    {
        /// <summary>pointCount points along the direction line, segmentLength apart, centred on its middle.</summary>
        Point3D[] DistributePointsUniformly(Line3D directionLine, int pointCount, double segmentLength);
    }

    public interface IRodLineLayoutService : IExtremeLineLayoutService
    {
        /// <summary>Two groups of points at the two ends of the line, pointsDistance apart within a group.</summary>
        IReadOnlyList<Point3D> GetEndGroupPoints(Line3D directionLine, int referencePointCount, double pointsDistance);
    }

    public interface ITransLineLayoutService : IProbeLayoutService
    {
        IEnumerable<Line3D> GetWidthLines(Line3D referenceLine, int count, double width, bool overEndPoints);
        Line3D PlaceWidthLineAtIndex(Line3D axialLine, Line3D widthLine, int index, int count, bool overEndPoints);
    }

    public interface ICrackProbeLayoutService : IProbeLayoutService
    {
        Line3D[] GetWidthLines(double startOffset, Line3D guidingLine, int lineCount, double uniformWidth);
    }

    public interface IRosetteProbeLayoutService : IProbeLayoutService
    {
        (List<Point3D> points, List<(int, int)> edges) CreateRosette(Point3D center, double radius, int radialsCount, int ringCount, double ringGradient, double innerRadius);
    }

    public interface IDicAreaLayoutService : IProbeLayoutService
    {
        IReadOnlyList<Point3D> TransformPolygonIfNeeded(IReadOnlyList<Point3D> vertices, PolygonShape shape, int ellipsePointCount);
        PolygonAreaResults CreateMesh(IReadOnlyList<Point3D> region, IReadOnlyList<IReadOnlyList<Point3D>> holes, IReadOnlyList<Point3D> customPoints);
        PolygonAreaResults CreateMesh(int approximatePointCount, IReadOnlyList<Point3D> region, IReadOnlyList<IReadOnlyList<Point3D>> holes, PolygonAreaGeneratorType meshType, int smoothingStepCount);
        /// <summary>The forms without holes that Privenex.Application's mesh generator calls.</summary>
        PolygonAreaResults CreateMesh(IReadOnlyCollection<Point3D> region, IReadOnlyCollection<Point3D> customPoints) => CreateMesh(region.ToList(), Array.Empty<IReadOnlyList<Point3D>>(), customPoints.ToList());
        PolygonAreaResults CreateMesh(int approximatePointCount, IReadOnlyList<Point3D> region, PolygonAreaGeneratorType meshType, int smoothingStepCount) => CreateMesh(approximatePointCount, region, Array.Empty<IReadOnlyList<Point3D>>(), meshType, smoothingStepCount);
    }
}
