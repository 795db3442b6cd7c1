using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Factories;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.ViewModels.Steps;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using WpfCanvas.Common.DataTypes.Geometry;

namespace MideNia.Calibration.ViewModels.Markers
{
    /// <summary>
    /// Helper lines of the perspective rectangle: lines of constant world X (vertical) or world Y
    /// (horizontal) inside the rectangle, drawn in the image through the perspective that the four
    /// corners and the physical size define.
    /// </summary>
    public partial class PerspectiveRectangleViewModel
    {
        private readonly IPerspectiveHelperServiceFactory? _helperServiceFactory;
        private readonly IComputedCalibration? _cameraModel;
        private readonly List<double> _verticalHelperLines = new();
        private readonly List<double> _horizontalHelperLines = new();

        /// <summary>
        /// A rectangle without origin offset whose corners the caller sets afterwards.
        /// </summary>
        public PerspectiveRectangleViewModel(
            PhysicalRectangleViewModel associatedPhysicalRectangle,
            IPerspectiveHelperServiceFactory helperServiceFactory,
            IComputedCalibration? cameraModel)
            : this(associatedPhysicalRectangle, null, default, default, default, default)
        {
            _helperServiceFactory = helperServiceFactory;
            _cameraModel = cameraModel;
        }

        /// <summary>Adds a line at world X; false if the rectangle already has it.</summary>
        public bool AddVerticalHelperLine(double x) => AddHelperLine(_verticalHelperLines, x);

        /// <summary>Adds a line at world Y; false if the rectangle already has it.</summary>
        public bool AddHorizontalHelperLine(double y) => AddHelperLine(_horizontalHelperLines, y);

        /// <summary>Removes the line at world X; false if the rectangle has none there.</summary>
        public bool RemoveVerticalHelperLine(double x) => RemoveHelperLine(_verticalHelperLines, x);

        /// <summary>Removes the line at world Y; false if the rectangle has none there.</summary>
        public bool RemoveHorizontalHelperLine(double y) => RemoveHelperLine(_horizontalHelperLines, y);

        private bool AddHelperLine(List<double> lines, double coordinate)
        {
            if (lines.Contains(coordinate))
            {
                return false;
            }

            lines.Add(coordinate);
            UpdateHelperLines();
            return true;
        }

        private bool RemoveHelperLine(List<double> lines, double coordinate)
        {
            if (!lines.Remove(coordinate))
            {
                return false;
            }

            UpdateHelperLines();
            return true;
        }

        /// <summary>
        /// Rebuilds <see cref="HelperLines"/> from the current corners and physical size. Each line
        /// joins the image points of its two ends on the rectangle's edges.
        /// </summary>
        private void ComputeHelperLines()
        {
            HelperLines.Clear();
            if (_helperServiceFactory == null || (_verticalHelperLines.Count == 0 && _horizontalHelperLines.Count == 0) ||
                Pt0 == null || PtX == null || PtY == null || PtXy == null ||
                _associatedPhysicalRectangle.Width <= 0 || _associatedPhysicalRectangle.Height <= 0)
            {
                return;
            }

            Point2D pt0 = Pt0.Value.PointPx, ptX = PtX.Value.PointPx, ptY = PtY.Value.PointPx, ptXy = PtXy.Value.PointPx;
            var service = _helperServiceFactory.Create(_cameraModel, pt0, ptX, ptY, ptXy,
                _associatedPhysicalRectangle.Width, _associatedPhysicalRectangle.Height);
            int cameraIndex = Pt0.Value.CameraIndex;

            // World X runs from 0 to the width along Pt0->PtX and PtY->PtXy, world Y from 0 to the
            // height along Pt0->PtY and PtX->PtXy.
            foreach (double x in _verticalHelperLines)
            {
                HelperLines.Add(new CameraLine(
                    new CameraPointPx(cameraIndex, FindOnEdge(service, pt0, ptX, x, true)),
                    new CameraPointPx(cameraIndex, FindOnEdge(service, ptY, ptXy, x, true))));
            }

            foreach (double y in _horizontalHelperLines)
            {
                HelperLines.Add(new CameraLine(
                    new CameraPointPx(cameraIndex, FindOnEdge(service, pt0, ptY, y, false)),
                    new CameraPointPx(cameraIndex, FindOnEdge(service, ptX, ptXy, y, false))));
            }
        }

        /// <summary>
        /// The image point on the edge start->end whose world X (or Y) is the given coordinate,
        /// found by bisection: the world coordinate grows steadily along an edge of the rectangle.
        /// A coordinate outside the edge gives the nearer end.
        /// </summary>
        private static Point2D FindOnEdge(IPerspectiveHelperService service, Point2D start, Point2D end, double coordinate, bool worldX)
        {
            double WorldAt(double t)
            {
                var world = service.Transform(new Point2D(start.X + (end.X - start.X) * t, start.Y + (end.Y - start.Y) * t));
                return worldX ? world.X : world.Y;
            }

            bool increasing = WorldAt(1) >= WorldAt(0);
            double lo = 0, hi = 1;
            for (int i = 0; i < 50; i++)
            {
                double mid = (lo + hi) / 2;
                if ((WorldAt(mid) < coordinate) == increasing)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }

            double tResult = (lo + hi) / 2;
            return new Point2D(start.X + (end.X - start.X) * tResult, start.Y + (end.Y - start.Y) * tResult);
        }
    }
}
