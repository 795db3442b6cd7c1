using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace HelixHelper
{
    /// <summary>
    /// Wrapper for the helix 3D viewport.
    /// </summary>
    public class HelixViewport3dExt : HelixViewport3D
    {
        /// <summary>
        /// Indicates whether rotations of the view are allowed only in one plane (XY)
        /// </summary>
        public static readonly DependencyProperty IsLockedToXyProperty
            = DependencyProperty.Register(nameof(IsLockedToXy), typeof(bool), typeof(HelixViewport3dExt),
                new PropertyMetadata(false, OnIsLockedToXyChanged));

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public HelixViewport3dExt()
        {
            // Left drag rotates by default; the lock handler swaps this for an empty gesture so
            // left drag pans instead.
            RotateGesture = new MouseGesture(MouseAction.LeftClick);
            // Pan needs Alt with the left button here so it does not collide with the plain
            // left-click rotate gesture.
            PanGesture = new MouseGesture(MouseAction.LeftClick, ModifierKeys.Alt);
            ResetCameraGesture = new MouseGesture(MouseAction.LeftDoubleClick);
            // Middle drag draws a zoom rectangle, shown with the diagonal resize cursor.
            ZoomRectangleCursor = Cursors.SizeNWSE;
            ZoomRectangleGesture = new MouseGesture(MouseAction.MiddleClick);
            PanGesture2 = new MouseGesture(MouseAction.RightClick); // this is needed to also allow the right button for panning

            // Ctrl+C on the inner viewport copies the rendered image; see ViewportOnKeyDown.
            Viewport.KeyDown += ViewportOnKeyDown;
        }

        /// <summary>
        /// Indicates whether rotations of the view are allowed only in one plane (XY)
        /// </summary>
        public bool IsLockedToXy
        {
            get { return (bool)GetValue(IsLockedToXyProperty); }
            set { SetValue(IsLockedToXyProperty, value); }
        }

        private static void OnIsLockedToXyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewport = (HelixViewport3dExt)d;
            var isLockedToXy = (bool)e.NewValue;

            // An empty MouseGesture matches no input, so when locked the left button can only pan
            // and the view stays in the XY plane.
            viewport.RotateGesture = isLockedToXy ? new MouseGesture() : new MouseGesture(MouseAction.LeftClick);
            viewport.PanGesture = isLockedToXy
                ? new MouseGesture(MouseAction.LeftClick)
                : new MouseGesture(MouseAction.LeftClick, ModifierKeys.Alt); // workaround to enable both pan with right button and rotation with left button, needed when is rotation unlocked

            // Rotation stays enabled even when locked; only the gesture that triggers it is
            // removed.
            viewport.IsRotationEnabled = true;
            // The default view depends on IsLockedToXy, so the bounding box fit and the default
            // camera are rebuilt before the reset below uses them.
            viewport.AdjustToBoundingBox();
            viewport.ResetCamera();
        }

        /// <summary>
        /// This method initializes the camera view to display everything that might be shown.
        /// This means that it should be called after loading the entire scene.
        /// </summary>
        public void InitializeCameraToDefaultView()
        {
            // Zoom extents needs the laid-out viewport, so calling this before Loaded is rejected
            // outright.
            if (!IsLoaded) throw new InvalidOperationException("The 3D viewport must be loaded before calling this method.");

            bool needToSwitchCameraBack = false;

            // switch camera to perspective, to prevent some rendering issues
            if (Camera is OrthographicCamera)
            {
                // AdjustCameraToDefaultView throws for an orthographic camera, so the camera must
                // be perspective before that call.
                ToggleCameraType();
                needToSwitchCameraBack = true;
            }

            // When the base class already zooms extents on load, that fit is kept instead of being
            // repeated.
            if (!ZoomExtentsWhenLoaded)
            {
                ZoomExtents(0);
            }

            AdjustCameraToDefaultView();
            // ResetCamera copies the newly built DefaultCamera into the active camera.
            ResetCamera();

            // switch camera back, if it was orthographic
            if (needToSwitchCameraBack)
            {
                // Toggling also converts DefaultCamera, so both cameras end up orthographic again.
                ToggleCameraType();
            }
        }

        /// <summary>
        /// Offsets the current camera and default camera by a specific vector.
        /// </summary>
        public void OffsetCamera(Vector3D offset)
        {
            // Both cameras move by the same offset, so a later reset returns to the shifted view
            // and not the old one.
            CameraController.CameraPosition += offset;
            DefaultCamera.Position += offset;
        }

        /// <summary>
        /// Sets a camera zoom center, according to the current mouse cursor position.
        /// </summary>
        public void SetZoomAroundMouseAccordingToHitTest(MouseEventArgs e)
        {
            var mousePosition = e.GetPosition(this);
            var hits = Viewport3DHelper.FindHits(Viewport, mousePosition);
            var allowZoomAroundMouse = false;

            if (hits != null && hits.Any())
            {
                // check whether the object should really be hittable. It seems that it is hittable despite IsHitTestVisible == false for all parents
                var current = hits.First().Visual;
                do
                {
                    // Walks up until an ItemsVisual3D is found; reaching the root without one
                    // throws, so every hittable visual must sit under one.
                    current = VisualTreeHelper.GetParent(current) ?? throw new InvalidOperationException("Logic error - all hittable elements must have some ItemsVisual3D as a parent.");
                } while (!(current is Controls.ItemsVisual3D));
                
                allowZoomAroundMouse = !((Controls.ItemsVisual3D)current).ExcludeFromHitTests;
            }
            // Zooming around the mouse point is enabled only when a hit lands on an item that is
            // not excluded; with no hit it is always disabled.
            ZoomAroundMouseDownPoint = allowZoomAroundMouse;
        }

        /// <summary>
        /// Toggles the camera between two types - Perspective and Orthographic. Does not work properly with different camera types.
        /// </summary>
        public void ToggleCameraType()
        {

            switch (Camera)
            {
                case PerspectiveCamera _:
                    // The look direction length is used as the orthographic width, so the visible
                    // extent roughly matches the perspective view at the target distance.
                    Camera = new OrthographicCamera(Camera.Position, Camera.LookDirection, Camera.UpDirection, Camera.LookDirection.Length)
                    {
                        NearPlaneDistance = Camera.NearPlaneDistance
                    };
                    if (DefaultCamera != null)
                    {
                        DefaultCamera = new OrthographicCamera(DefaultCamera.Position, DefaultCamera.LookDirection, DefaultCamera.UpDirection, DefaultCamera.LookDirection.Length)
                        {
                            NearPlaneDistance = DefaultCamera.NearPlaneDistance
                        };
                    }
                    break;
                case OrthographicCamera _:
                    // The field of view is fixed at 45 degrees, so the original perspective angle
                    // is not restored after a round trip.
                    Camera = new PerspectiveCamera(Camera.Position, Camera.LookDirection, Camera.UpDirection, 45)
                    {
                        NearPlaneDistance = Camera.NearPlaneDistance
                    };
                    if (DefaultCamera != null)
                    {
                        DefaultCamera = new PerspectiveCamera(DefaultCamera.Position, DefaultCamera.LookDirection, DefaultCamera.UpDirection, 45)
                        {
                            NearPlaneDistance = DefaultCamera.NearPlaneDistance
                        };
                    }
                    break;
                default:
                    // Only the perspective and orthographic types are supported; any other camera
                    // type throws.
                    throw new InvalidOperationException("The camera is of an unexpected type.");
            }
        }

        /// <summary>
        /// Rotates the camera to the default position, changes near plane distance float with current bounding box being displayed.
        /// Important : boundingBox property controls not all, be careful - if some parts of displayed object lie outside of the bounding box,
        /// some parts might not be visible!!
        /// </summary>
        /// <param name="boundingBox">Bounding box to which to adjust. If not specified, first expected content is used.</param>
        /// <param name="keepZoom">If true, will not try to zoom extents to the objects - will keep camera's look direction length.</param>
        public void AdjustToBoundingBox(Rect3D? boundingBox = null, bool keepZoom = false)
        {
            // switch camera to perspective, to prevent some rendering issues
            var needToSwitchCameraBack = false;
            if (Camera is OrthographicCamera)
            {
                // Same reason as in InitializeCameraToDefaultView: the default view helper rejects
                // orthographic cameras.
                ToggleCameraType();
                needToSwitchCameraBack = true;
            }

            // Read before the zoom changes it, so keepZoom can restore the old distance
            // afterwards.
            var currentLookDist = Camera.LookDirection.Length;

            if (boundingBox.HasValue)
            {
                ZoomExtents(boundingBox.Value, 0);
            }
            else 
            {
                ZoomExtents(0);
            }
            AdjustCameraToDefaultView();
            // The default view sets its near plane to 1% of the fitted distance; the same value
            // goes to the live camera.
            Camera.NearPlaneDistance = DefaultCamera.NearPlaneDistance;
            if (keepZoom)
            {
                var direction = Camera.LookDirection;
                direction.Normalize();
                // Only the length is restored: direction from the fit, distance from before. With
                // a fitted length of 50 and an old one of 20, the vector is scaled to length 20.
                Camera.LookDirection = direction * currentLookDist;
            }

            // switch camera back, if it was orthographic
            if (needToSwitchCameraBack)
            {
                ToggleCameraType();
            }
        }

        /// <summary>
        /// Saves the image, currently visible in the viewport to the Windows clipboard. Magnification must be 1.
        /// </summary>
        public void SaveDisplayedImageToClipboard()
        {
            // Renders at the viewport's current pixel size with its background brush; the summary
            // requires a magnification of 1.
            var image = Viewport3DHelper.RenderBitmap(Viewport, Background);
            Clipboard.SetImage(image);
        }

        /// <summary>
        /// Adjusts the current camera position so that the default view is the same, as imagined in the WPF 3D Toolkit.
        /// </summary>
        private void AdjustCameraToDefaultView()
        {
            // Builds a PerspectiveCamera from Camera values, so callers switch the camera to
            // perspective first.
            if (Camera is OrthographicCamera) throw new NotSupportedException("This method does not support orthographic cameras.");

            // The point the camera currently looks at; the new default camera is placed so it
            // looks at the same point from the same distance.
            var originalLook = Camera.Position + Camera.LookDirection;
            var radius = Camera.LookDirection.Length;

            Vector3D newLookDirection;
            Vector3D newUpDirection;

            if (IsLockedToXy)
            {
                newLookDirection = new Vector3D(0, 0, -radius);
                newUpDirection = new Vector3D(0, 1, 0);
            }
            else
            {
                // Spreads the distance evenly over three axes: a radius of 30 gives about 17.32
                // per axis, and the vector length stays 30.
                var lookDirectionXyz = Math.Sqrt(radius * radius / 3);
                newLookDirection = new Vector3D(-lookDirectionXyz, lookDirectionXyz, -lookDirectionXyz);
                // Z is up for the oblique view; the locked top-down view uses Y as up instead.
                newUpDirection = new Vector3D(0, 0, 1);
            }

            var newPosition = originalLook - newLookDirection;

            // compute neat near plane distance
            var nearPlaneDistance = radius * 0.01;

            DefaultCamera = new PerspectiveCamera(newPosition, newLookDirection, newUpDirection, 45)
            {
                NearPlaneDistance = nearPlaneDistance
            };
        }

        /// <summary>
        /// Handles the key down events on this 3D viewport.
        /// </summary>
        private void ViewportOnKeyDown(object sender, KeyEventArgs e)
        {
            // Only an exact Ctrl combination counts; Ctrl+Shift+C is ignored.
            if (Keyboard.Modifiers != ModifierKeys.Control) return;

            // copy the displayed image to the Windows clipboard
            if (e.Key == Key.C)
            {
                SaveDisplayedImageToClipboard();
                e.Handled = true;
            }
        }
    }
}
