// Stand-in for WpfCanvas, which no registry here serves: how markers answer the mouse, how the viewport is turned and how several camera images are laid out; callers name the same setting in several ways.
namespace WpfCanvas.Services.Manipulators
{
    public enum MarkerInteractivity
    {
        None,
        Disabled = None,
        Locked = None,
        NoInteraction = None,
        NoInteractivity = None,
        NonInteractive = None,
        Off = None,
        ReadOnly = None,
        Select,
        MouseSelectable = Select,
        Selectable = Select,
        SelectableNonEditable = Select,
        SelectingMarkers = Select,
        Selection = Select,
        SelectMarkers = Select,
        Edit,
        DraggingMarkers = Edit,
        Editable = Edit,
        EditMarkers = Edit,
        MouseEditable = Edit,
        MoveStrong = Edit,
        EditAndSelect,
        EditableSelectable = EditAndSelect,
        Interactive = EditAndSelect,
        MoveEditAndRemove = EditAndSelect,
    }
}

namespace WpfCanvas.Services.Rendering
{
    /// <summary>Clockwise turn of the viewport in degrees.</summary>
    public enum ViewportRotation
    {
        None = 0,
        Clockwise0 = 0,
        Default = 0,
        Normal = 0,
        R0 = 0,
        Rot0 = 0,
        Rotate0 = 0,
        Rotation0 = 0,
        Up = 0,
        R90 = 90,
        ClockWise = 90,
        Clockwise = 90,
        Clockwise90 = 90,
        Cw = 90,
        QuarterRotation = 90,
        Right = 90,
        Rot90 = 90,
        Rotate90 = 90,
        Rotate90Clockwise = 90,
        Rotate90InClockwiseDirection = 90,
        RotateRightBy90Deg = 90,
        Rotated90Right = 90,
        Rotation90 = 90,
        R180 = 180,
        FullRotationClockwise = 180,
        Rot180 = 180,
        Rotate180 = 180,
        Rotation180 = 180,
        R270 = 270,
        Ccw = 270,
        Clockwise270 = 270,
        CounterClockWise = 270,
        CounterClockwise = 270,
        Left = 270,
        Rotate90InCounterclockwiseDirection = 270,
        RotateLeftBy90Deg = 270,
        Rotated90Left = 270,
    }
}

namespace WpfCanvas.Common.Overlays
{
    /// <summary>How the images of several cameras are placed beside each other.</summary>
    public enum ImageOverlayOrientation
    {
        Horizontal,
        Left,
        Bottom,
        BottomRight,
        TopLeft,
        UpLeft,
        ColsRows,
        Chessboard,
        LandscapeRight90,
        CameraXRight_YUpSpace,
        TopRightToBottomLeft,
    }
}

namespace WpfCanvas.Common
{
    /// <summary>The codec a canvas video is written with.</summary>
    public enum VideoEncoder
    {
        Uncompressed,
        MotionJpeg,
        Mpeg4,
    }
}
