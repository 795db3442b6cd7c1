/*
 * Camera-level setup layered on the basic image setup: frame rate, optional gain, a list of
 * shutter times, several acquisition and display toggles, and alignment grid rectangles.
 */
using GalriNor.Types.Geometry;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos
{
    public class MethodBasicCameraSetupDto : MethodBasicImageSetupDto
    {
        public double Fps { get; set; }
        /// <summary>
        /// Nullable, so a missing gain can be told apart from a gain of zero.
        /// </summary>
        public double? Gain { get; set; }
        public IReadOnlyList<double> ShutterMs { get; set; }
        public bool IsSynchronizationActive { get; set; }
        public bool IsAutoShutterEnabled { get; set; }
        public bool IsAntiAliasingEnabled { get; set; }
        public bool IsAlignmentGridVisible { get; set; }
        public IReadOnlyList<Rectangle2I> AlignmentGrids { get; set; }
    }
}
