/*
 * Mutable holder for triangle quality figures (angle range in degrees, area range, largest aspect
 * ratio) with a one-line text summary.
 */
using System.Text;

namespace GalriNor.Types.PolygonArea
{
    public class PolygonAreaInfo
    {
        public double MinTriangleAngleDegrees { get; set; }
        public double MaxTriangleAngleDegrees { get; set; }
        public double MinTriangleArea { get; set; }
        public double MaxTriangleArea { get; set; }
        public double LargestAspectRation { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // F0 prints whole numbers, so an area of 0.4 shows as 0; the aspect ratio keeps two
            // decimals.
            sb.Append($"Angles[degrees]={MinTriangleAngleDegrees:F0}-{MaxTriangleAngleDegrees:F0} ");
            sb.Append($"Areas={MinTriangleArea:F0}-{MaxTriangleArea:F0} ");
            sb.Append($"MaxAspect={LargestAspectRation:F2}");
            return sb.ToString();
        }
    }
}
