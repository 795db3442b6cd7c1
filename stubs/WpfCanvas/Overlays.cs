// Stand-in for WpfCanvas, which no registry here serves: the layers of the canvas, the camera images and the attachable marker overlays.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Wpf;
using WpfCanvas.Common.Overlays.Elements;
using WpfCanvas.Common.Overlays.Elements.ViewModels;

namespace WpfCanvas.Common.Overlays
{
    /// <summary>
    /// A layer of markers that the canvas holds in its AttachableOverlays; the canvas hands itself
    /// and its data context on when the overlay is attached.
    /// </summary>
    public abstract class AttachableOverlay : FrameworkElement
    {
        public CanvasControl Canvas { get; internal set; }

        /// <summary>The view model of the marker that owns the element, or null when none here does.</summary>
        public abstract IMarkerViewModel FindMarkerViewModel(ISelectableElement element);
    }

    /// <summary>
    /// The camera images under the markers and the aids drawn over them.
    /// </summary>
    public class ImageOverlay
    {
        private readonly List<WriteableBitmap> _bitmaps = new List<WriteableBitmap>();

        public bool ShowAlignmentControl { get; set; }
        public bool ShowHighlights { get; set; }
        public bool ShowEdges { get; set; }
        public bool ShowBrightnessIndicator { get; set; }
        public bool UseImageScaling { get; set; }
        public bool ShowImageResolution { get; set; }
        public bool ShowAoiControl { get; set; }
        public bool SynchronizeAoiSize { get; set; }
        public bool IsAoiCentered { get; set; }
        public ImageOverlayOrientation Orientation { get; set; }

        public IReadOnlyList<Size2I> ImageSizes { get; private set; } = new Size2I[0];
        public IReadOnlyList<BitmapSource> Bitmaps => _bitmaps;
        public IReadOnlyList<Rectangle2I> AlignmentRectangles { get; private set; } = new Rectangle2I[0];
        public IReadOnlyList<Rectangle2I> AoIs { get; private set; } = new Rectangle2I[0];

        /// <summary>Prepares one blank image slot of the given size per camera.</summary>
        public void InitializeForImages(IReadOnlyList<Size2I> imageSizes)
        {
            ImageSizes = imageSizes.ToArray();
            _bitmaps.Clear();
        }

        /// <summary>Copies the frames into the slots, reusing a slot's bitmap while the size stays.</summary>
        public void UpdateImages(IReadOnlyList<ImageB> images)
        {
            for (var i = 0; i < images.Count; i++)
            {
                var image = images[i];
                if (image == null) continue;
                if (i < _bitmaps.Count && _bitmaps[i].PixelWidth == image.Width && _bitmaps[i].PixelHeight == image.Height)
                    image.CopyToBitmapSource(_bitmaps[i]);
                else if (i < _bitmaps.Count)
                    _bitmaps[i] = image.ToWritableBitmap();
                else
                    _bitmaps.Add(image.ToWritableBitmap());
            }
        }

        public void SetAlignmentRectangles(IReadOnlyList<Rectangle2I> rectangles) => AlignmentRectangles = rectangles.ToArray();

        public void SetAoIs(IReadOnlyList<Rectangle2I> aois) => AoIs = aois.ToArray();

        internal void Release()
        {
            _bitmaps.Clear();
            ImageSizes = new Size2I[0];
        }
    }
}
