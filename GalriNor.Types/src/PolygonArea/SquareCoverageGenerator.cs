/*
 * Wraps a bounding box and a half side in a SquareCoverageResult that tiles the box with squares.
 */
using GalriNor.Types.Geometry;

namespace GalriNor.Types.PolygonArea
{
    public class SquareCoverageGenerator : ICoverageGenerator
    {
        public CoverageGeneratorType Type => CoverageGeneratorType.Squares;
        public ICoverageResult Compute(Rectangle2D boundingBox, double halfSide) => new SquareCoverageResult(boundingBox, halfSide);
    }
}
