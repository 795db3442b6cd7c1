/*
 * Holds one camera's identity, resolution, current preview bitmap and selection state for a WPF
 * view to bind to. Identity and resolution are fixed at construction. Image and Selected raise
 * PropertyChanged only when the new value differs, through OnPropertyChanged, which takes the
 * calling property's name. Subclasses supply the resolution text and the non-trackable flag, and
 * GetCameraInfoDto packs the fixed fields with that flag.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types.Geometry;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace MideNia.Common.Camera.ViewModels
{
    public abstract class CameraPreviewViewModelBase : INotifyPropertyChanged
    {
        private static readonly string DemoCameraModelPrefix = "Demo";
        private WriteableBitmap image;
        private bool selected;

        protected CameraPreviewViewModelBase(string productName, string modelName, string id, Size2I resolution)
        {
            ProductName = productName;
            ModelName = modelName;
            Id = id;
            Resolution = resolution;
        }

        public string ProductName { get; }
        public string ModelName { get; }
        public string Id { get; }

        public WriteableBitmap Image
        {
            get => image;
            set
            {
                // The static object.Equals accepts null on either side, so assigning null while
                // the image is already null raises no event.
                if (Equals(image, value))
                    return;
                image = value;
                OnPropertyChanged();
            }
        }

        public Size2I Resolution { get; }

        public bool Selected
        {
            get => selected;
            set
            {
                if (selected == value)
                    return;
                selected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// StartsWith(string) compares case-sensitively under the current culture, so "DemoCam"
        /// counts as a demo camera but "demoCam" does not; a null ModelName throws here.
        /// </summary>
        public bool IsDemoCamera => ModelName.StartsWith(DemoCameraModelPrefix);

        public abstract string ResolutionInfo { get; }
        public abstract bool NonTrackable { get; }

        /// <summary>
        /// The DTO carries the preview's own fields, its non-trackable flag and no area of interest.
        /// </summary>
        public CameraInfoDto GetCameraInfoDto()
            => new CameraInfoDto(ProductName, ModelName, Id, Resolution) { IsCameraNonTrackable = NonTrackable };

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member, so the Image setter raises the event for
        /// "Image" without passing a name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
