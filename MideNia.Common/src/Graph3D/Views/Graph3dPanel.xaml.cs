/*
 * Connects the 3D viewport to the view model found in DataContext, in both directions. Every
 * camera change is pushed to the view model. The view model moves the camera back through its
 * OffsetCamera and ZoomExtents events. Toolbar handlers turn the up direction in quarter turns,
 * toggle the camera type, and switch the lighting to full and back. While the panel is loaded,
 * data-binding trace output is limited to critical messages.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using MideNia.Common.Graph3D.ViewModels;
using HelixHelper;
using HelixToolkit.Wpf;

namespace MideNia.Common.Graph3D.Views
{
    public partial class Graph3dPanel
    {
        /// <summary>
        /// A quarter turn per click: the left button passes +90 and the right button passes -90.
        /// </summary>
        private const double ViewRotationStepInDegrees = 90;

        /// <summary>
        /// This reference is kept so the handlers can be detached from the previous view model when
        /// DataContext changes. Otherwise an old model could keep moving this camera.
        /// </summary>
        private IGraph3dPanelViewModelBase _vm;
        /// <summary>
        /// These hold the lighting saved before full lighting is switched on, and the next toggle
        /// restores them.
        /// </summary>
        private double                     _originalAmbient;
        private double                     _originalBrightness;

        public Graph3dPanel()
        {
            InitializeComponent();

            // In the designer no handlers are attached, so no view model is ever read.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return; // no initialization in design mode
            }

            DataContextChanged += (s, e) =>
            {
                if (_vm != null)
                {
                    _vm.OffsetCamera -= VmOnOffsetCamera;
                    _vm.ZoomExtents  -= VmOnZoomExtents;
                }

                // A null DataContext leaves the panel unbound. Any other object must implement the
                // interface, or this cast throws.
                _vm = (IGraph3dPanelViewModelBase) DataContext;
                if (_vm != null)
                {
                    // Sends the current camera right away, so the new view model does not wait for
                    // the next camera movement to learn it.
                    CommitCameraToVm();
                    _vm.OffsetCamera += VmOnOffsetCamera;
                    _vm.ZoomExtents  += VmOnZoomExtents;
                }
            };

            Loaded += (s, e) =>
            {
                // Unloaded sets the level back to Warning, so the reduced trace output applies
                // only while the panel is loaded.
                PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;
            };

            Unloaded += (s, e) =>
            {
                // reset default value
                PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning;
            };
        }

        /// <summary>
        /// The view model moves the camera only once the viewport is loaded.
        /// </summary>
        private void Viewport3DOnLoaded(object sender, RoutedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.IsViewLoaded = true;
            }
        }

        private void Viewport3DOnCameraChanged(object sender, RoutedEventArgs e)
        {
            if (_vm != null)
            {
                CommitCameraToVm();
            }
        }

        private void CommitCameraToVm()
        {
            var totalTransform = Viewport3DHelper.GetTotalTransform(Viewport3D.Viewport);
            // A NaN in M11 marks a transform that cannot be used. Nothing is sent in that case,
            // and the next camera change tries again.
            if (!double.IsNaN(totalTransform.M11))
            {
                // The field of view is passed as null whenever the camera is not a
                // PerspectiveCamera.
                _vm.SetCameraDirection(Viewport3D.Camera.LookDirection,
                    (Viewport3D.Camera as PerspectiveCamera)?.FieldOfView, totalTransform);
            }
        }

        private void Viewport3DOnMouseMove(object sender, MouseEventArgs e)
        {
            Viewport3D.SetZoomAroundMouseAccordingToHitTest(e);
        }

        private void VmOnOffsetCamera(object                       sender,
                                      OffsetCameraEventArgs eventArgs)
        {
            Viewport3D.OffsetCamera(eventArgs.Offset);
        }

        private void VmOnZoomExtents(object                    sender,
                                     ZoomExtentsEventArgs eventArgs)
        {
            Viewport3D.AdjustToBoundingBox(eventArgs.BoundingBox, false);
        }

        private void OrthoToggleButtonOnClick(object sender, RoutedEventArgs e)
        {
            Viewport3D.ToggleCameraType();
        }

        private void RotateViewLeftButtonOnClick(object sender, RoutedEventArgs e)
        {
            RotateViewBy(ViewRotationStepInDegrees);
        }

        private void RotateViewRightButtonOnClick(object sender, RoutedEventArgs e)
        {
            RotateViewBy(-ViewRotationStepInDegrees);
        }

        private void RotateViewBy(double angleInDegrees)
        {
            // The rotation axis is the look direction, so the view direction stays fixed and only
            // UpDirection turns. This spins the picture within the screen plane by the given
            // angle.
            var rotatedDirection = new RotateTransform3D(new AxisAngleRotation3D(Viewport3D.Camera.LookDirection, angleInDegrees));
            Viewport3D.Camera.UpDirection = rotatedDirection.Transform(Viewport3D.Camera.UpDirection);
        }

        private void LightingToggleButtonOnClick(object sender, RoutedEventArgs e)
        {
            // An ambient value below 1 counts as normal lighting, so it is saved and both values
            // go to full. Otherwise the saved values are restored.
            if (SunLight.Ambient < 1)
            {
                _originalAmbient    = SunLight.Ambient;
                _originalBrightness = SunLight.Brightness;
                SunLight.Ambient    = 1;
                SunLight.Brightness = 1;
            }
            else
            {
                SunLight.Ambient    = _originalAmbient;
                SunLight.Brightness = _originalBrightness;
            }
        }
    }
}
