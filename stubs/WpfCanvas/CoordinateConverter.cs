// Stand-in for WpfCanvas, which no registry here serves: converts points of the canvas control to image pixels.
using System.Windows;
using GalriNor.Types.Calibration;

namespace WpfCanvas.Common
{
    public interface ICoordinateConverter
    {
        /// <summary>The image under a point of the control, with the pixel it falls on; null off the images.</summary>
        CameraPointPx? ToImagePoint(Point controlPoint);
    }
}
