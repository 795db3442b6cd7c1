using System;
using System.Windows.Media.Media3D;

namespace MideNia.Common.Graph3D.ViewModels
{
    /// <summary>   Event information for Offset Camera events. </summary>
    public class OffsetCameraEventArgs : EventArgs
    {
        public OffsetCameraEventArgs(Vector3D offset)
        {
            Offset = offset;
        }

        /// <summary>   Gets the offset. </summary>
        public Vector3D Offset { get; }
    }

    public class ZoomExtentsEventArgs : EventArgs
    {
        /// <summary>
        /// A null bounding box is passed to AdjustToBoundingBox unchanged.
        /// </summary>
        public ZoomExtentsEventArgs(Rect3D? boundingBox)
        {
            BoundingBox = boundingBox;
        }

        public Rect3D? BoundingBox { get; }
    }
}
