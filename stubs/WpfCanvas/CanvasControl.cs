// Stand-in for WpfCanvas, which no registry here serves: the image canvas; it draws the camera images in a row, zoomed and turned, and reports the mouse in image pixels.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using WpfCanvas.Common;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Common.Overlays.Elements;
using WpfCanvas.Common.Overlays.Elements.ViewModels;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;

namespace WpfCanvas
{
    public class CanvasDebugMessageEventArgs : EventArgs
    {
        public CanvasDebugMessageEventArgs(string message) => Message = message;

        public string Message { get; }
    }

    public class CanvasControl : Control, ICoordinateConverter
    {
        private ISelectableElement _selectedElement;
        private double _zoom = 1;
        private double? _memorizedZoom;
        private ViewportRotation _rotation;
        private Size2I? _templatePreview;
        private Point _mousePosition;

        public CanvasControl()
        {
            Focusable = true;
            ClipToBounds = true;
            Background = Brushes.Black;
            ImageOverlay = new ImageOverlay();
            VideoRecorder = new CanvasVideoRecorder(this);
            AttachableOverlays.CollectionChanged += OnAttachableOverlaysChanged;
        }

        /// <summary>Problems of drawing, and with UseDebugContext each drawing, reported as text.</summary>
        public static event EventHandler<CanvasDebugMessageEventArgs> DebugMessageReceived;

        public static bool UseDebugContext { get; set; }

        public static bool IsMouseLeftButtonPressed => Mouse.LeftButton == MouseButtonState.Pressed;

        public event EventHandler SelectedElementChanged;
        public event EventHandler<CanvasMouseButtonEventArgs> CanvasMouseDown;
        public event EventHandler<CanvasMouseButtonEventArgs> CanvasMouseUp;
        public event EventHandler<CanvasMouseButtonEventArgs> CanvasMouseDoubleClick;
        public event EventHandler<CanvasMouseEventArgs> CanvasMouseMove;
        public event EventHandler<ImageRectangleChangedEventArgs> ImageAlignmentChanged;
        public event EventHandler<ImageRectangleChangedEventArgs> ImageAoiChanged;

        public ImageOverlay ImageOverlay { get; }
        public ObservableCollection<AttachableOverlay> AttachableOverlays { get; } = new ObservableCollection<AttachableOverlay>();
        public CanvasVideoRecorder VideoRecorder { get; }
        public MarkerInteractivity MarkerInteractivity { get; set; }
        public bool IsMultipleSelectionEnabled { get; set; }
        public bool TrackMouseMove { get; set; }
        public int DefaultLineWidthMultiplier { get; set; } = 1;

        /// <summary>The element the user works on; with multiple selection the earlier ones stay selected too.</summary>
        public ISelectableElement SelectedElement
        {
            get => _selectedElement;
            set
            {
                if (ReferenceEquals(_selectedElement, value)) return;
                if (!IsMultipleSelectionEnabled) SelectedElements.Clear();
                if (value != null && !SelectedElements.Contains(value)) SelectedElements.Add(value);
                _selectedElement = value;
                SelectedElementChanged?.Invoke(this, EventArgs.Empty);
                Refresh();
            }
        }

        public List<ISelectableElement> SelectedElements { get; } = new List<ISelectableElement>();

        /// <summary>The view models of the markers that own the selected elements, each once.</summary>
        public IReadOnlyList<IMarkerViewModel> GetSelectedMarkerViewModels() =>
            SelectedElements.SelectMany(e => AttachableOverlays.Select(o => o.FindMarkerViewModel(e)))
                .Where(vm => vm != null).Distinct().ToList();

        public void Refresh() => InvalidateVisual();

        /// <summary>Back to fitting the images into the control.</summary>
        public void ResetZoom(bool zoomOutAndFillWindow = false, bool restoreMemorizedZoom = false)
        {
            _zoom = restoreMemorizedZoom && _memorizedZoom.HasValue ? _memorizedZoom.Value : 1;
            Refresh();
        }

        /// <summary>Keeps the present zoom for images of another size: it is memorized and set again.</summary>
        public void MemorizeAndRestoreZoom()
        {
            _memorizedZoom = _zoom;
            ResetZoom(restoreMemorizedZoom: true);
        }

        public void RotateViewport(ViewportRotation rotation)
        {
            _rotation = rotation;
            Refresh();
        }

        /// <summary>Shows a square of the correlation template's size at the mouse.</summary>
        public void ShowCorrelationTemplatePreview(Size2I templateSize)
        {
            _templatePreview = templateSize;
            Refresh();
        }

        public void HideCorrelationTemplatePreview()
        {
            _templatePreview = null;
            Refresh();
        }

        public void CopyDisplayedImageToClipboard() => Clipboard.SetImage(RenderDisplayedImage());

        /// <summary>Lets go of the images and the selection.</summary>
        public void Release()
        {
            ImageOverlay.Release();
            SelectedElements.Clear();
            _selectedElement = null;
            Refresh();
        }

        internal BitmapSource RenderDisplayedImage()
        {
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            bitmap.Freeze();
            return bitmap;
        }

        protected override void OnRender(DrawingContext dc)
        {
            var started = DateTime.UtcNow;
            try
            {
                dc.DrawRectangle(Background, null, new Rect(RenderSize));
                var layout = GetImageLayout();
                dc.PushTransform(GetViewTransform());
                for (var i = 0; i < layout.Count && i < ImageOverlay.Bitmaps.Count; i++)
                    dc.DrawImage(ImageOverlay.Bitmaps[i], layout[i]);
                var pen = new Pen(Brushes.Yellow, DefaultLineWidthMultiplier);
                if (ImageOverlay.ShowAlignmentControl)
                {
                    for (var i = 0; i < layout.Count && i < ImageOverlay.AlignmentRectangles.Count; i++)
                        dc.DrawRectangle(null, pen, ToScreen(layout[i], i, ImageOverlay.AlignmentRectangles[i]));
                }

                if (ImageOverlay.ShowAoiControl)
                {
                    for (var i = 0; i < layout.Count && i < ImageOverlay.AoIs.Count; i++)
                        dc.DrawRectangle(null, pen, ToScreen(layout[i], i, ImageOverlay.AoIs[i]));
                }

                dc.Pop();
                if (_templatePreview is { } t)
                    dc.DrawRectangle(null, pen, new Rect(_mousePosition.X - t.Width / 2.0, _mousePosition.Y - t.Height / 2.0, t.Width, t.Height));
            }
            catch (Exception ex)
            {
                DebugMessageReceived?.Invoke(this, new CanvasDebugMessageEventArgs("Canvas drawing failed: " + ex.Message));
            }

            if (UseDebugContext)
                DebugMessageReceived?.Invoke(this, new CanvasDebugMessageEventArgs($"Canvas drawn in {(DateTime.UtcNow - started).TotalMilliseconds:0.0} ms."));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (ToImagePoint(e.GetPosition(this)) is not { } point) return;
            var args = new CanvasMouseButtonEventArgs(e, point);
            if (e.ClickCount == 2) CanvasMouseDoubleClick?.Invoke(this, args);
            else CanvasMouseDown?.Invoke(this, args);
            e.Handled |= args.Handled;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (ToImagePoint(e.GetPosition(this)) is not { } point) return;
            var args = new CanvasMouseButtonEventArgs(e, point);
            CanvasMouseUp?.Invoke(this, args);
            e.Handled |= args.Handled;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            _mousePosition = e.GetPosition(this);
            if (_templatePreview != null) Refresh();
            if (ToImagePoint(_mousePosition) is not { } point) return;
            var args = new CanvasMouseEventArgs(e, point);
            CanvasMouseMove?.Invoke(this, args);
            e.Handled |= args.Handled;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            _zoom = Math.Clamp(_zoom * (e.Delta > 0 ? 1.25 : 0.8), 0.05, 100);
            Refresh();
            e.Handled = true;
        }

        /// <summary>The image under a control point, with the pixel it falls on.</summary>
        public CameraPointPx? ToImagePoint(Point position)
        {
            var inverse = GetViewTransform().Value;
            if (!inverse.HasInverse) return null;
            inverse.Invert();
            var p = inverse.Transform(position);
            var layout = GetImageLayout();
            for (var i = 0; i < layout.Count; i++)
            {
                if (!layout[i].Contains(p)) continue;
                var size = ImageOverlay.ImageSizes[i];
                return new CameraPointPx(i, new Point2D((p.X - layout[i].X) * size.Width / layout[i].Width, (p.Y - layout[i].Y) * size.Height / layout[i].Height));
            }

            return null;
        }

        /// <summary>The images side by side at the same scale, fitted into the control.</summary>
        private IReadOnlyList<Rect> GetImageLayout()
        {
            var sizes = ImageOverlay.ImageSizes;
            var totalWidth = sizes.Sum(s => (double)s.Width);
            var maxHeight = sizes.Count == 0 ? 0 : sizes.Max(s => (double)s.Height);
            if (totalWidth <= 0 || maxHeight <= 0 || ActualWidth <= 0 || ActualHeight <= 0) return new Rect[0];
            var quarterTurn = _rotation is ViewportRotation.R90 or ViewportRotation.R270;
            var scale = quarterTurn
                ? Math.Min(ActualHeight / totalWidth, ActualWidth / maxHeight)
                : Math.Min(ActualWidth / totalWidth, ActualHeight / maxHeight);
            var x = (ActualWidth - totalWidth * scale) / 2;
            var y = (ActualHeight - maxHeight * scale) / 2;
            var rects = new List<Rect>();
            foreach (var s in sizes)
            {
                rects.Add(new Rect(x, y, s.Width * scale, s.Height * scale));
                x += s.Width * scale;
            }

            return rects;
        }

        private Transform GetViewTransform()
        {
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var group = new TransformGroup();
            group.Children.Add(new ScaleTransform(_zoom, _zoom, center.X, center.Y));
            group.Children.Add(new RotateTransform((int)_rotation, center.X, center.Y));
            return group;
        }

        private Rect ToScreen(Rect imageRect, int imageIndex, Rectangle2I rectangle)
        {
            var size = ImageOverlay.ImageSizes[imageIndex];
            var sx = imageRect.Width / size.Width;
            var sy = imageRect.Height / size.Height;
            return new Rect(imageRect.X + rectangle.X * sx, imageRect.Y + rectangle.Y * sy, rectangle.Width * sx, rectangle.Height * sy);
        }

        private void OnAttachableOverlaysChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var overlay in e.OldItems?.OfType<AttachableOverlay>() ?? Enumerable.Empty<AttachableOverlay>())
                overlay.Canvas = null;
            foreach (var overlay in e.NewItems?.OfType<AttachableOverlay>() ?? Enumerable.Empty<AttachableOverlay>())
            {
                overlay.Canvas = this;
                // The overlay's bindings (its ItemsSource) read the canvas's data context.
                overlay.SetBinding(DataContextProperty, new System.Windows.Data.Binding(nameof(DataContext)) { Source = this });
            }
            Refresh();
        }
    }
}
