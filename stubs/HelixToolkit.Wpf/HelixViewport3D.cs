// Stand-in for HelixToolkit.Wpf, which no registry here serves: a 3-D viewport holding a Viewport3D, its cameras, gestures and zoom-to-fit.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    [ContentProperty(nameof(Children))]
    public class HelixViewport3D : ContentControl
    {
        public static readonly RoutedEvent CameraChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(CameraChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HelixViewport3D));

        public HelixViewport3D()
        {
            // The Viewport3D is set directly as Content, with no view cube or other overlays,
            // unlike HelixToolkit's templated viewport.
            Viewport = new Viewport3D { Camera = new PerspectiveCamera(new Point3D(0, 0, 10), new Vector3D(0, 0, -10), new Vector3D(0, 1, 0), 45) };
            Content = Viewport;
            DefaultCamera = (ProjectionCamera)Viewport.Camera.Clone();
            CameraController = new CameraController(this);
            Loaded += (s, e) => { if (ZoomExtentsWhenLoaded) ZoomExtents(0); };
        }

        public event RoutedEventHandler CameraChanged
        {
            add => AddHandler(CameraChangedEvent, value);
            remove => RemoveHandler(CameraChangedEvent, value);
        }

        public Viewport3D Viewport { get; }
        public Visual3DCollection Children => Viewport.Children;
        public CameraController CameraController { get; }
        public ProjectionCamera DefaultCamera { get; set; }

        public ProjectionCamera Camera
        {
            get => (ProjectionCamera)Viewport.Camera;
            set
            {
                Viewport.Camera = value;
                OnCameraChanged();
            }
        }

        /// <summary>
        /// These gesture, cursor and rotation settings are only stored and never read, so mouse
        /// input never moves the camera here, whereas HelixToolkit drives its camera controller
        /// with them.
        /// </summary>
        public InputGesture RotateGesture { get; set; }
        public InputGesture PanGesture { get; set; }
        public InputGesture PanGesture2 { get; set; }
        public InputGesture ResetCameraGesture { get; set; }
        public InputGesture ZoomRectangleGesture { get; set; }
        public Cursor ZoomRectangleCursor { get; set; }
        public bool IsRotationEnabled { get; set; } = true;
        public bool ZoomExtentsWhenLoaded { get; set; }
        public bool ZoomAroundMouseDownPoint { get; set; }

        /// <summary>Copies the default camera's position, directions and near plane into the active camera.</summary>
        public void ResetCamera()
        {
            if (DefaultCamera == null) return;
            Camera.Position = DefaultCamera.Position;
            Camera.LookDirection = DefaultCamera.LookDirection;
            Camera.UpDirection = DefaultCamera.UpDirection;
            Camera.NearPlaneDistance = DefaultCamera.NearPlaneDistance;
            OnCameraChanged();
        }

        /// <summary>Fits the bounds of all shown visuals into the view.</summary>
        public void ZoomExtents(double animationTime = 0)
        {
            // Both ZoomExtents overloads ignore animationTime and move the camera at once, whereas
            // HelixToolkit animates the move over that many milliseconds.
            var bounds = Rect3D.Empty;
            foreach (var child in Viewport.Children)
                bounds.Union(VisualTreeHelper.GetDescendantBounds(child));
            if (!bounds.IsEmpty) ZoomExtents(bounds, animationTime);
        }

        /// <summary>Keeps the look direction and moves the camera so the bounding sphere of the box fills the view.</summary>
        public void ZoomExtents(Rect3D bounds, double animationTime = 0)
        {
            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            var radius = Math.Max(new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2, 1e-6);
            var direction = Camera.LookDirection;
            direction.Normalize();
            double distance;
            if (Camera is PerspectiveCamera perspective)
                distance = radius / Math.Sin(perspective.FieldOfView * Math.PI / 360);
            else
            {
                distance = radius * 2;
                ((OrthographicCamera)Camera).Width = radius * 2;
            }
            Camera.LookDirection = direction * distance;
            Camera.Position = center - Camera.LookDirection;
            OnCameraChanged();
        }

        internal void OnCameraChanged() => RaiseEvent(new RoutedEventArgs(CameraChangedEvent, this));
    }

    /// <summary>Moves the active camera of its viewport.</summary>
    public class CameraController
    {
        private readonly HelixViewport3D _viewport;

        public CameraController(HelixViewport3D viewport) => _viewport = viewport;

        public Point3D CameraPosition
        {
            get => _viewport.Camera.Position;
            set
            {
                _viewport.Camera.Position = value;
                _viewport.OnCameraChanged();
            }
        }
    }
}
