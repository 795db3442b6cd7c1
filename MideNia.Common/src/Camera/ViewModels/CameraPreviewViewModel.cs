/*
 * A display model for one camera choice in a preview list. It can be built from a primitive
 * identity, from a camera description, or from an image file on disk. All three constructors chain
 * into the first one, which sets the identity fields and the optional model selector. The
 * description constructor adds formatted range texts and the master flag, and the file constructor
 * adds the preview bitmap. GetCameraInfoDto turns the identity back into a transfer object.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Cameras.Dtos;
using MideNia.Common.Resources;
using GalriNor.Types.Geometry;
using PropertyChanged;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;


namespace MideNia.Common.Camera.ViewModels
{
    public sealed partial class CameraPreviewViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Compared by IsDemoCamera against the start of ModelName.
        /// </summary>
        private static readonly string DemoCameraModelPrefix = "Demo";


        public CameraPreviewViewModel(
            string productName,
            string modelName,
            string id,
            Size2I resolution,
            ICameraModelSelectorViewModel? cameraModelSelector = null)
        {
            // Only identity and selector are set here, so ImageTooltip, FpsInfo and ResolutionInfo
            // stay null and IsMasterCamera stays false unless a chaining constructor fills them.
            ProductName = productName;
            ModelName = modelName;
            Id = id;
            Resolution = resolution;
            CameraModelSelector = cameraModelSelector;
        }

        /// <summary>
        /// Resolution is taken from the description's maximum resolution, not its minimum.
        /// </summary>
        public CameraPreviewViewModel(
            CameraDescriptionDto desc,
            ICameraModelSelectorViewModel? cameraModelSelector = null)
            : this(desc.ProductName, desc.ModelName, desc.Id, desc.MaxResolution, cameraModelSelector)
        {
            IsMasterCamera = desc.IsMasterCamera;
            // F0 prints the circle range bounds with no decimals, so a range of 12.4 to 30.6 ends
            // in "12-31px".
            ImageTooltip = $"{Strings.CalibrationCircleDiameter}: {desc.CircleSizeRangePx.Start:F0}-{desc.CircleSizeRangePx.End:F0}px";
            ResolutionInfo = $"{desc.MinResolution}px - {desc.MaxResolution}px";
            FpsInfo = $"{desc.MinFps:F0}fps - {desc.MaxFps:F0}fps";
        }

        /// <summary>
        /// The file name serves as both product and model name and the full path as Id, so
        /// IsDemoCamera is true here only when the file name starts with the demo prefix.
        /// </summary>
        public CameraPreviewViewModel(
            FileInfo fileInfo,
            WriteableBitmap image,
            Size2I resolution,
            ICameraModelSelectorViewModel cameraModelSelector)
            : this(fileInfo.Name, fileInfo.Name, fileInfo.FullName, resolution, cameraModelSelector)
        {
            Image = image;
            // Shows a single value from Size2I's own text form, because a file has no min/max
            // range.
            ResolutionInfo = $"{Resolution}px";
        }

        public string ProductName { get; }
        public string ModelName { get; }
        public string Id { get; }
        public string ImageTooltip { get; }
        public string FpsInfo { get; }
        public string ResolutionInfo { get; }
        public WriteableBitmap? Image { get; set; }
        public Size2I Resolution { get; }
        public bool Selected { get; set; }
        /// <summary>
        /// Uses the single-argument StartsWith, which is case-sensitive and culture-sensitive.
        /// </summary>
        public bool IsDemoCamera => ModelName.StartsWith(DemoCameraModelPrefix);
        public bool IsMasterCamera { get; }
        public ICameraModelSelectorViewModel? CameraModelSelector { get; }

        /// <summary>
        /// Carries only the four identity values; image, selection and master flag are not
        /// included.
        /// </summary>
        public CameraInfoDto GetCameraInfoDto()
            => new(ProductName, ModelName, Id, Resolution);

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null!)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
