// Stand-in for GalriNor.Calibration, which no registry here serves: the plane homography of a hand-given perspective coordinate system (four image points to the corners of a world rectangle), solved by OpenCV.
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using OpenCvSharp;

namespace GalriNor.Calibration.Plane2D
{
    public partial class PerspectiveCoordSystemInfo
    {
        /// <summary>
        /// The image-to-world homography mapping Origin to (0,0), XAxis to (worldX,0), YAxis to (0,worldY)
        /// and XyAxis to (worldX,worldY); a left-handed system flips world Y. Lens distortion is not removed.
        /// </summary>
        public static PerspectiveTransform2D ComputeTransform(PerspectiveCoordinates coordinates, double worldXLength, double worldYLength,
            bool isLeftHanded, ICameraModelExt cameraModel)
        {
            double y = isLeftHanded ? -worldYLength : worldYLength;
            var src = new[] { coordinates.Origin, coordinates.XAxis, coordinates.YAxis, coordinates.XyAxis }
                .Select(p => new Point2f((float)p.X, (float)p.Y)).ToArray();
            var dst = new[] { new Point2f(0, 0), new Point2f((float)worldXLength, 0), new Point2f(0, (float)y), new Point2f((float)worldXLength, (float)y) };
            using var h = Cv2.GetPerspectiveTransform(src, dst);
            var m = new double[9];
            for (int i = 0; i < 9; i++) m[i] = h.At<double>(i / 3, i % 3);
            return PerspectiveTransform2D.FromRowSpan9(m);
        }
    }
}
