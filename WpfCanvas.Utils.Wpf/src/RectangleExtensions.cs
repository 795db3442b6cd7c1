/*
 * Rotates a WPF Rect with an OpenTK 3×3 matrix, working in float.
 */
using OpenTK;
using System.Windows;

namespace WpfCanvas.Utils.Wpf
{
    public static class RectangleExtensions
    {
        public static Rect GetRotatedRect(this Rect rect, Matrix3 rotationMatrix)
        {
            var p1 = rotationMatrix * new Vector3((float)rect.Left, (float)rect.Top, 0f);
            // Only the Left-Top and Right-Bottom corners are rotated, and the Rect constructor
            // orders the two points.
            var p3 = rotationMatrix * new Vector3((float)rect.Right, (float)rect.Bottom, 0f);

            return new Rect(new Point(p1.X, p1.Y), new Point(p3.X, p3.Y));
        }
    }
}
