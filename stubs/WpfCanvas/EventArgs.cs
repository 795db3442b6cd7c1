// Stand-in for WpfCanvas, which no registry here serves: the mouse and alignment events of the canvas, in image pixels of one camera.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;

namespace WpfCanvas.Common.DataTypes.EventArgs
{
    public class CanvasMouseEventArgs : System.EventArgs
    {
        public CanvasMouseEventArgs(MouseEventArgs mouseEventArgs, CameraPointPx point)
        {
            MouseEventArgs = mouseEventArgs;
            Point = point;
        }

        public MouseEventArgs MouseEventArgs { get; }

        /// <summary>The image point under the mouse and the camera whose image it is on.</summary>
        public CameraPointPx Point { get; }

        public bool Handled { get; set; }

        public Point GetPosition(IInputElement relativeTo) => MouseEventArgs.GetPosition(relativeTo);
    }

    public class CanvasMouseButtonEventArgs : CanvasMouseEventArgs
    {
        public CanvasMouseButtonEventArgs(MouseButtonEventArgs mouseEventArgs, CameraPointPx point)
            : base(mouseEventArgs, point)
        {
        }

        public MouseButton ChangedButton => ((MouseButtonEventArgs)MouseEventArgs).ChangedButton;

        public int ClickCount => ((MouseButtonEventArgs)MouseEventArgs).ClickCount;
    }

    public class ImageRectangleChangedEventArgs : System.EventArgs
    {
        public ImageRectangleChangedEventArgs(IReadOnlyList<Rectangle2I> rectangles) => Rectangles = rectangles;

        /// <summary>The alignment rectangle of each image, as the user left them.</summary>
        public IReadOnlyList<Rectangle2I> Rectangles { get; }
    }
}
