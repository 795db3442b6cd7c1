/*
 * Holds the detection result for one crack as an immutable pair: a 3D guiding line along the crack
 * and a single width value for it.
 */
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Application.Requests.Methods.Dtos
{
    /// <summary>
    /// Crack detecion results for one crack.
    /// </summary>
    public class DetectedCrackProbeDto
    {
        public DetectedCrackProbeDto(Line3D guidingLine, double uniformWidth)
        {
            GuidingLine = guidingLine;
            UniformWidth = uniformWidth;
        }

        public double UniformWidth { get; }

        public Line3D GuidingLine { get; }
    }
}
