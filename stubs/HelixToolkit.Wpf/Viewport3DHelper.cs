// Stand-in for HelixToolkit.Wpf, which no registry here serves: hit tests, rendering to a bitmap and the total 3-D to screen transform of a Viewport3D.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Viewport3DHelper
    {
        /// <summary>
        /// Holds fewer fields than HelixToolkit's hit result, which also gives the surface normal
        /// and the hit mesh; here only the visual, model, point and distance are filled.
        /// </summary>
        public class HitResult
        {
            public DependencyObject Visual { get; set; }
            public Model3D Model { get; set; }
            public Point3D Position { get; set; }
            public double Distance { get; set; }
        }

        /// <summary>All visuals under the point, nearest first.</summary>
        public static IList<HitResult> FindHits(Viewport3D viewport, Point position)
        {
            var hits = new List<HitResult>();
            VisualTreeHelper.HitTest(viewport, null, result =>
            {
                if (result is RayMeshGeometry3DHitTestResult mesh)
                    hits.Add(new HitResult { Visual = mesh.VisualHit, Model = mesh.ModelHit, Position = mesh.PointHit, Distance = mesh.DistanceToRayOrigin });
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(position));
            return hits.OrderBy(h => h.Distance).ToList();
        }

        /// <summary>Renders the viewport at its own pixel size over the given background.</summary>
        public static BitmapSource RenderBitmap(Viewport3D viewport, Brush background)
        {
            var width = Math.Max(1, (int)viewport.ActualWidth);
            var height = Math.Max(1, (int)viewport.ActualHeight);
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            var backgroundVisual = new DrawingVisual();
            using (var context = backgroundVisual.RenderOpen())
                context.DrawRectangle(background ?? Brushes.Transparent, null, new Rect(0, 0, width, height));
            bitmap.Render(backgroundVisual);
            bitmap.Render(viewport);
            return bitmap;
        }

        /// <summary>View, projection and viewport matrices of the viewport's camera multiplied together.</summary>
        public static Matrix3D GetTotalTransform(Viewport3D viewport)
        {
            var camera = (ProjectionCamera)viewport.Camera;
            var aspect = viewport.ActualHeight > 0 ? viewport.ActualWidth / viewport.ActualHeight : 1;
            var m = GetViewMatrix(camera);
            m.Append(GetProjectionMatrix(camera, aspect));
            var w = viewport.ActualWidth / 2;
            var h = viewport.ActualHeight / 2;
            m.Append(new Matrix3D(w, 0, 0, 0, 0, -h, 0, 0, 0, 0, 1, 0, w, h, 0, 1));
            return m;
        }

        private static Matrix3D GetViewMatrix(ProjectionCamera camera)
        {
            var z = -camera.LookDirection;
            z.Normalize();
            var x = Vector3D.CrossProduct(camera.UpDirection, z);
            x.Normalize();
            var y = Vector3D.CrossProduct(z, x);
            var p = (Vector3D)camera.Position;
            return new Matrix3D(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Vector3D.DotProduct(x, p), -Vector3D.DotProduct(y, p), -Vector3D.DotProduct(z, p), 1);
        }

        private static Matrix3D GetProjectionMatrix(ProjectionCamera camera, double aspect)
        {
            var near = camera.NearPlaneDistance;
            var far = double.IsInfinity(camera.FarPlaneDistance) ? 1e10 : camera.FarPlaneDistance;
            if (camera is PerspectiveCamera perspective)
            {
                var xScale = 1 / Math.Tan(perspective.FieldOfView * Math.PI / 360);
                var yScale = aspect * xScale;
                var zScale = far / (near - far);
                return new Matrix3D(xScale, 0, 0, 0, 0, yScale, 0, 0, 0, 0, zScale, -1, 0, 0, zScale * near, 0);
            }

            var width = ((OrthographicCamera)camera).Width;
            var depth = near - far;
            return new Matrix3D(2 / width, 0, 0, 0, 0, aspect * 2 / width, 0, 0, 0, 0, 1 / depth, 0, 0, 0, near / depth, 1);
        }
    }
}
