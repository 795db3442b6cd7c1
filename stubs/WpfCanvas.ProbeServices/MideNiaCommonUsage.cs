// Stand-in for WpfCanvas.ProbeServices, which no registry here serves: the geometric checks and point counts that MideNia.Common's 3-D probe views ask of the layout.
using GalriNor.Types.Geometry.Lines;

namespace WpfCanvas.ProbeServices
{
    public static class RodLineLayoutServiceExtensions
    {
        /// <summary>
        /// Points of a rod line: one more than the whole L0 segments (L0 / l0SegmentCount long) that fit on the line.
        /// </summary>
        public static int GetTotalPointCount(this IRodLineLayoutService layoutService, decimal l0, int l0SegmentCount, double directionLineLength)
            => (int)(directionLineLength / ((double)l0 / l0SegmentCount)) + 1;
    }
}

namespace WpfCanvas.ProbeServices.DefaultServices
{
    /// <summary>
    /// A length (or line) is long enough to lay probe points on when it exceeds MinimumLength.
    /// </summary>
    public static class GeometricConstraints
    {
        public const double MinimumLength = 1e-6;

        public static bool IsLengthSufficient(double length) => length > MinimumLength;

        public static bool IsLengthSufficient(decimal length) => IsLengthSufficient((double)length);

        public static bool IsLengthSufficient(Line3D line) => IsLengthSufficient(line.Length);
    }
}
