/*
 * Holds the image points, in pixels, that define a coordinate system, together with the world
 * origin and orientation; the Y point is optional.
 */
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class CoordinateSystemPointsDto {
        public Point2D ImagePt0Px { get; set; }

        public Point2D ImagePtXPx { get; set; }
        
        public Point2D? ImagePtYPx { get; set; }

        public Point2D WorldOrigin { get; set; }

        public CoordinateSystemOrientation Orientation { get; set; }

        /// <summary>
        /// This lazy iterator yields the origin and the X point, then the Y point only when it is
        /// set, so there are two or three points. Property values are read during enumeration, not
        /// at the call.
        /// </summary>
        [ItemNotNull]
        public IEnumerable<Point2D> EnumeratePointsPx() {
            yield return this.ImagePt0Px;
            yield return this.ImagePtXPx;
            if (this.ImagePtYPx.HasValue) {
                yield return this.ImagePtYPx.Value;
            }
        }
    }
}
