/*
 * Drives a set of grid-line view models from one bounding box. Update snaps the box outwards to
 * round multiples of a power of ten and passes the box, unit scale, origin and major line spacing
 * to every view model. UpdateWithScaling first rescales the thinner axes by powers of ten so that
 * all axes are of comparable size, then does the same snapping in the scaled space. It returns the
 * scale factors so the caller can apply them to the model. The label setters route per-axis names,
 * descriptions and custom labels to each view model by its length and width directions.
 */
using HelixHelper.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using ArgumentException = System.ArgumentException;

namespace HelixHelper.Extensions
{
    public static class GridLinesVisual3dVmExtensions
    {
        /// <summary>
        /// Resets every view model to an empty box, unit scale, zero origin and spacing 1, which is
        /// also how an empty bounding box is handled.
        /// </summary>
        public static void Clear(this IReadOnlyCollection<GridLinesVisual3dVm> gridLinesVms)
        {
            foreach (var gridLinesVm in gridLinesVms)
            {
                gridLinesVm.Update(Rect3D.Empty, Media3dExtensions.OnePoint, Media3dExtensions.ZeroPoint, 1);
            }
        }
        
        /// <summary>
        /// Updates the grid lines. The function is supposed to be called only if there is no scaling
        /// used, i.e. modelScale is (1,1,1).
        /// </summary>
        public static Rect3D Update(this IReadOnlyCollection<GridLinesVisual3dVm> gridLinesVms,
            Rect3D boundingBox, Point3D originPoint)
        {
            if (boundingBox.IsEmpty)
            {
                gridLinesVms.Clear();
                return boundingBox;
            }

            // The snapped box is returned so the caller can fit its view to the same extent the
            // grid covers.
            var expanded = ExpandBoundingBox(boundingBox);
            gridLinesVms.Update(expanded.boundingBox, Media3dExtensions.OnePoint, originPoint, expanded.majorLineDistance);
            return expanded.boundingBox;
        }

        /// <summary>
        /// Updates the grid lines with scaling.
        /// </summary>
        public static Point3D UpdateWithScaling(this IReadOnlyCollection<GridLinesVisual3dVm> gridLinesVms,
            Rect3D boundingBox, Point3D originPoint)
        {
            if (boundingBox.IsEmpty)
            {
                gridLinesVms.Clear();
                // A unit scale is returned for an empty box, so callers can apply the result
                // without special-casing.
                return Media3dExtensions.OnePoint;
            }

            // Scaling comes before expansion so the grid spacing is chosen from the scaled
            // extents. The origin is scaled by the same per-axis factors, e.g. factors (1,100,1)
            // move origin (2,0.03,5) to (2,3,5).
            var scaled = ScaleBoundingBox(boundingBox);
            var expanded = ExpandBoundingBox(scaled.boundingBox);
            var scaledOrigin = new Point3D(originPoint.X * scaled.transform.X, originPoint.Y * scaled.transform.Y,
                originPoint.Z * scaled.transform.Z);
            gridLinesVms.Update(expanded.boundingBox, scaled.transform, scaledOrigin, expanded.majorLineDistance);
            return scaled.transform;
        }

        static void Update(this IReadOnlyCollection<GridLinesVisual3dVm> gridLinesVms,
            Rect3D boundingBox, Point3D modelScale, Point3D originPoint, double majorLineDistance)
        {
            // An origin outside the snapped box is replaced by the NaN point, which the view
            // models receive instead of a position.
            if (!boundingBox.Contains(originPoint)) originPoint = Media3dExtensions.EmptyPoint;
            foreach (var gridLinesVm in gridLinesVms)
            {
                gridLinesVm.Update(boundingBox, modelScale, originPoint, majorLineDistance);
            }
        }

        public static void SetUnitName(this IReadOnlyCollection<GridLinesVisual3dVm> gridLinesVms, string unitName)
        {
            foreach (var gridLinesVm in gridLinesVms)
            {
                gridLinesVm.SetUnitName(unitName);
            }
        }

        public static void SetUnitNames(this IReadOnlyCollection<GridLinesVisual3dVm> gridLinesVms,
            string unitNameX, string unitNameY, string unitNameZ)
        {
            foreach (var gridLinesVm in gridLinesVms)
            {
                // Each view model takes the name of the axis its length runs along and of the axis
                // its width runs along.
                var unitName = MapDirectionToName(gridLinesVm.LengthDirection, unitNameX, unitNameY, unitNameZ);
                var unitName2 = MapDirectionToName(gridLinesVm.WidthDirection, unitNameX, unitNameY, unitNameZ);
                gridLinesVm.SetUnitNames(unitName, unitName2);
            }
        }

        public static void SetAxisDescriptions(this IReadOnlyCollection<GridLinesVisual3dVm> gridLinesVms,
            string axisDescriptionX, string axisDescriptionY, string axisDescriptionZ)
        {
            foreach (var gridLinesVm in gridLinesVms)
            {
                var trueAxisX = MapDirectionToName(gridLinesVm.LengthDirection, axisDescriptionX, axisDescriptionY, axisDescriptionZ);
                var trueAxisY = MapDirectionToName(gridLinesVm.WidthDirection, axisDescriptionX, axisDescriptionY, axisDescriptionZ);
                gridLinesVm.SetAxisDescriptions(trueAxisX, trueAxisY);
            }
        }

        public static void SetCustomLabels(this IReadOnlyCollection<GridLinesVisual3dVm> gridLinesVms,
            IDictionary<double, string> customLabelsX, IDictionary<double, string> customLabelsY,
            IDictionary<double, string> customLabelsZ)
        {
            foreach (var gridLinesVm in gridLinesVms)
            {
                var trueLabelsX = MapDirectionToLabels(gridLinesVm.LengthDirection, customLabelsX, customLabelsY, customLabelsZ);
                var trueLabelsY = MapDirectionToLabels(gridLinesVm.WidthDirection, customLabelsX, customLabelsY, customLabelsZ);
                gridLinesVm.SetCustomLabels(trueLabelsX,trueLabelsY);
            }
        }

        public static void ClearCustomLabels(this IReadOnlyCollection<GridLinesVisual3dVm> gridLinesVms)
        {
            foreach (var gridLinesVm in gridLinesVms)
            {
                gridLinesVm.ClearCustomLabels();
            }
        }

        /// <summary>
        /// Scales the bounding box to ensure equal proportions. Returns the bounding box, and also
        /// the scale factors that were used to transform the bounding box.
        /// </summary>
        internal static (Rect3D boundingBox, Point3D transform) ScaleBoundingBox(Rect3D boundingBox)
        {
            // The longest axis keeps factor 1 and the other two are scaled towards it. Ties go to
            // the later branch: with SizeX equal to SizeY and both above SizeZ, the first test
            // fails because it is strict, so Y acts as the reference.
            double xScale = 1;
            double yScale = 1;
            double zScale = 1;
            
            if (boundingBox.SizeX > boundingBox.SizeY && boundingBox.SizeX > boundingBox.SizeZ)
            {
                yScale = ComputeScale(boundingBox.SizeX, boundingBox.SizeY);
                zScale = ComputeScale(boundingBox.SizeX, boundingBox.SizeZ);
            }
            else if (boundingBox.SizeY > boundingBox.SizeZ)
            {
                xScale = ComputeScale(boundingBox.SizeY, boundingBox.SizeX);
                zScale = ComputeScale(boundingBox.SizeY, boundingBox.SizeZ);
            }
            else
            {
                xScale = ComputeScale(boundingBox.SizeZ, boundingBox.SizeX);
                yScale = ComputeScale(boundingBox.SizeZ, boundingBox.SizeY);
            }

            var scaled = new Rect3D(boundingBox.X * xScale, boundingBox.Y * yScale, boundingBox.Z * zScale,
                boundingBox.SizeX * xScale, boundingBox.SizeY * yScale, boundingBox.SizeZ * zScale);
            var transform = new Point3D(xScale, yScale, zScale);
            return (scaled, transform);
        }
        
        /// <summary>
        /// Computes a power-of-ten scale factor that brings the scaled dimension closest to the
        /// reference dimension.
        /// </summary>
        /// <exception cref="ArgumentException">The reference dimension is smaller than the scaled dimension.</exception>
        internal static double ComputeScale(double referenceDimension, double scaledDimension)
        {
            // Tries factors 1, 10, 100 and so on while the scaled size keeps getting closer to the
            // reference. E.g. reference 500, scaled 3 gives differences 497, 470, 200, 2500, so
            // 100 is returned. A scaled size of 0 stops at once and returns 1. The result is never
            // below 1, and a reference smaller than the scaled size throws.
            if(referenceDimension < scaledDimension) throw new ArgumentException("Logic error - the reference dimension must be bigger.");
            double previousScaleFactor;
            double scaleFactor = 1;
            double previousDifference;
            double difference;
            do
            {
                previousScaleFactor = scaleFactor;
                scaleFactor *= 10.0;
                previousDifference = Math.Abs(referenceDimension - scaledDimension * previousScaleFactor);
                difference = Math.Abs(referenceDimension - scaledDimension * scaleFactor);
            } while (difference < previousDifference);
            
            return previousScaleFactor;
        }

        /// <summary>
        /// Expands the bounding box slightly, and computes the main line distance.
        /// </summary>
        internal static (Rect3D boundingBox, double majorLineDistance) ExpandBoundingBox(Rect3D boundingBox)
        {
            double scale = 1;
            // Half of the box diagonal is shrunk by factors of ten until it is at most 10, which
            // makes scale a power of ten of at least 1. E.g. sizes 300, 400, 0 give a diagonal of
            // 500 and a half of 250, then 25, then 2.5, so scale is 100.
            var axisMinimalLength = Math.Sqrt(boundingBox.SizeX * boundingBox.SizeX +
                                          boundingBox.SizeY * boundingBox.SizeY +
                                          boundingBox.SizeZ * boundingBox.SizeZ) * 0.5;
            while (axisMinimalLength > 10)
            {
                scale *= 10;
                axisMinimalLength *= 0.1;
            }
            
            // The start is floored and the size rounded up to multiples of scale, so the snapped
            // box always contains the original. E.g. X=130, SizeX=250, scale 100 give newX=100 and
            // newSizeX=ceil(280/100)*100=300.
            var newX = Math.Floor(boundingBox.X / scale) * scale;
            var newY = Math.Floor(boundingBox.Y / scale) * scale;
            var newZ = Math.Floor(boundingBox.Z / scale) * scale;

            var newSizeX = Math.Ceiling(((boundingBox.X - newX) + boundingBox.SizeX) / scale) * scale;
            var newSizeY = Math.Ceiling(((boundingBox.Y - newY) + boundingBox.SizeY) / scale) * scale;
            var newSizeZ = Math.Ceiling(((boundingBox.Z - newZ) + boundingBox.SizeZ) / scale) * scale;

            // An odd number of steps is made even by adding one more step on the side with the
            // smaller margin. In the example above the left margin of 30 is not below the right
            // margin of 20, so the box grows to the right and newSizeX becomes 400.
            if ((int) (newSizeX / scale) % 2 == 1)
            {
                if (boundingBox.X - newX < (newX + newSizeX) - boundingBox.X - boundingBox.SizeX)
                    newX -= scale;
                newSizeX += scale;
            }

            if ((int) (newSizeY / scale) % 2 == 1)
            {
                if (boundingBox.Y - newY < (newY + newSizeY) - boundingBox.Y - boundingBox.SizeY)
                    newY -= scale;
                newSizeY += scale;
            }

            if ((int) (newSizeZ / scale) % 2 == 1)
            {
                if (boundingBox.Z - newZ < (newZ + newSizeZ) - boundingBox.Z - boundingBox.SizeZ)
                    newZ -= scale;
                newSizeZ += scale;
            }
            // The step size used for snapping is returned as the major line distance.
            return (new Rect3D(newX, newY, newZ, newSizeX, newSizeY, newSizeZ), scale);
        }

        /// <summary>
        /// The first positive component picks the axis. Any vector without a positive X or Y,
        /// including (-1,0,0), falls through to the Z name.
        /// </summary>
        internal static string? MapDirectionToName(Vector3D vector, string nameX, string nameY, string nameZ)
        {
            if (vector.X > 0) return nameX;
            if (vector.Y > 0) return nameY;
            return nameZ;
        }

        internal static IDictionary<double, string>? MapDirectionToLabels(Vector3D vector, IDictionary<double, string>? labelsX,
            IDictionary<double, string>? labelsY, IDictionary<double, string>? labelsZ)
        {
            if (vector.X > 0) return labelsX;
            if (vector.Y > 0) return labelsY;
            return labelsZ;
        }
    }
}
