/*
 * Wraps a bounding box and a radius in a CircleCoverageResult that lays staggered circle centers
 * over the box.
 */
using GalriNor.Types.Geometry;

namespace GalriNor.Types.PolygonArea
{
    public class CircleCoverageGenerator : ICoverageGenerator
    {
        public CoverageGeneratorType Type => CoverageGeneratorType.Circles;
        public ICoverageResult Compute(Rectangle2D boundingBox, double radius) => new CircleCoverageResult(boundingBox, radius);
    }
}
