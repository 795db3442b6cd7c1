#nullable enable
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;
using GalriNor.Types.Geometry;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Step that creates a camera model from parameters without connected camera.
    /// </summary>
    public class CameraModelFromParametersStepVm : StepperWizardPageViewModel<SharedCameraModelFromParametersWizardData>, ICameraModelFromParametersStepVm, ICameraModelOfflineStepVm
    {
        /// <summary>
        /// Defaults are restored by Cleanup, so a later run of the wizard starts from the same
        /// values.
        /// </summary>
        private const double DefaultFocalLengthMm = 16.0;
        private const double DefaultPixelSizeUm = 3.45;
        private const int DefaultWidthPx = 2448;
        private const int DefaultHeightPx = 2048;

        private readonly ICameraModelCalibrationService _calibrationService;
        private ImageFileSelectionControlViewModel? _imageFileSelection;
        private int _widthPx = DefaultWidthPx;
        private int _heightPx = DefaultHeightPx;
        private double _focalLengthMm = DefaultFocalLengthMm;
        private double _pixelSizeUm = DefaultPixelSizeUm;

        public CameraModelFromParametersStepVm(
            IMediator mediator,
            IDialogService dialogService,
            ICameraModelCalibrationService calibrationService,
            StepperWizardSharedDataLocator dataLocator)
            : base(dataLocator, dialogService, mediator)
        {
            _calibrationService = calibrationService;
            SharedData.Step = this;
        }

        /// <summary>
        /// Gets or sets the focal length in millimeters.
        /// </summary>
        public double FocalLengthMm
        {
            get => _focalLengthMm;
            set
            {
                if (_focalLengthMm == value)
                {
                    return;
                }

                _focalLengthMm = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the pixel size in micrometers.
        /// </summary>
        public double PixelSizeUm
        {
            get => _pixelSizeUm;
            set
            {
                if (_pixelSizeUm == value)
                {
                    return;
                }

                _pixelSizeUm = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the image resolution width reset the path of loaded image file if value changes when image size is not equal.
        /// </summary>
        public int WidthPx
        {
            get => _widthPx;
            set
            {
                if (value == _widthPx)
                {
                    return;
                }

                _widthPx = value;
                OnPropertyChanged();
                OnResolutionManuallyChanged();
            }
        }

        /// <summary>
        /// Gets the image resolution height and reset the path of loaded image file if value changes when image size is not equal.
        /// </summary>
        public int HeightPx
        {
            get => _heightPx;
            set
            {
                if (value == _heightPx)
                {
                    return;
                }

                _heightPx = value;
                OnPropertyChanged();
                OnResolutionManuallyChanged();
            }
        }

        public ImageFileSelectionControlViewModel? ImageFileSelection
        {
            get => _imageFileSelection;
            private set
            {
                if (Equals(_imageFileSelection, value))
                {
                    return;
                }

                _imageFileSelection = value;
                OnPropertyChanged();
            }
        }

        protected override bool ConfirmDiscard => true;

        protected override bool IsResetAoiRequired => false;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus =>
            RequiredSynchronizationStatus.None;

        public IComputedCameraModel GetCameraModel()
        {
            // The id encodes the parameters with two decimals, e.g. 16 mm and 3.45 µm give
            // "f16.00mm_p3.45μm".
            var cameraId = $"f{FocalLengthMm:F2}mm_p{PixelSizeUm:F2}μm";
            var imageResolution = new Size2I(WidthPx, HeightPx);

            var cameraInfoDto = CameraInfoDto.CreateCenteredCameraInfo(cameraId, imageResolution);
            // Converts mm to µm before dividing, e.g. 16 mm * 1000 / 3.45 µm ≈ 4637.68 px. A pixel
            // size of zero gives infinity rather than an exception.
            double focalLengthPx = (FocalLengthMm * 1000.0) / PixelSizeUm; // PixelSizeUm is in micrometers

            return _calibrationService.CreateCentered(cameraInfoDto, focalLengthPx);
        }

        protected override Task OnActivateAsync(bool initialize)
        {
            // The selection model is created once; its handler is added on every activation
            // because OnDeactivateAsync removes it.
            if (initialize)
            {
                ImageFileSelection = new ImageFileSelectionControlViewModel(Mediator, DialogService);
            }

            if (ImageFileSelection != null)
            {
                ImageFileSelection.PropertyChanged += ImageFileSelection_OnPropertyChanged;
            }

            // Navigation parameters must be processed on every activation - provides prefilled image file path
            if (SharedData.NavigationParameters == null)
            {
                // This step cannot run without navigation parameters, unlike the camera selection
                // step.
                throw new ArgumentNullException("CameraModelOfflineNavigationParameter are expected to be defined.");
            }

            var navigationParameters =
                NavigationPropertyNames.GetCameraModelOfflineParameters(SharedData.NavigationParameters);
            var prefilledFilePath = navigationParameters.ImageFilePath;

            if (!string.IsNullOrEmpty(prefilledFilePath) && ImageFileSelection != null)
            {
                ImageFileSelection.ImageFilePath = prefilledFilePath;
                // This triggers the image load and resolution update of the WidthPx and HeightPx properties
            }
            
            return Task.CompletedTask;
        }

        protected override Task OnDeactivateAsync(bool commit)
        {
            // Deactivation assumes a preceding initializing activation; after Cleanup the
            // selection is null and this throws.
            if (ImageFileSelection == null)
            {
                throw new InvalidOperationException("Logic error - ImageFileSelection is not set.");
            }

            ImageFileSelection.PropertyChanged -= ImageFileSelection_OnPropertyChanged;
            return Task.CompletedTask;
        }

        public override void Cleanup()
        {
            // The selection is dropped before the resolution is reset, so these resets do not
            // clear a file path through OnResolutionManuallyChanged.
            ImageFileSelection = null;
            FocalLengthMm = DefaultFocalLengthMm;
            PixelSizeUm = DefaultPixelSizeUm;
            WidthPx = DefaultWidthPx;
            HeightPx = DefaultHeightPx;   
        }

        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            return Task.FromResult((IReadOnlyList<string>)Array.Empty<string>());
        }

        protected override string GetValidationErrors()
        {
            return string.Empty;
        }

        private void OnResolutionManuallyChanged()
        {
            // With no loaded image there is nothing to keep in sync.
            if (ImageFileSelection?.ImageFilePath == null)
            {
                return;
            }

            if(WidthPx == ImageFileSelection.ImageResolution.Width && HeightPx == ImageFileSelection.ImageResolution.Height)
            {
                // If the image resolution is the same as the manually set resolution, do not reset the image path
                return;
            }

            // Remove loaded image file if the resolution properties was manually changed
            ImageFileSelection.ImageFilePath = null;
        }

        /// <summary>
        /// Updates the resolution properties when the image file is loaded.
        /// </summary>
        private void ImageFileSelection_OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ImageFileSelectionControlViewModel.ImageResolution))
            {
                return;
            }

            // A zero resolution from the image selection is ignored, so the previous width and
            // height are kept.
            if(ImageFileSelection == null || ImageFileSelection.ImageResolution == Size2I.Zero)
            {
                return;
            }

            // Avoid OnResolutionManuallyChanged call causing clearing of the image path
            _widthPx = ImageFileSelection.ImageResolution.Width;
            // Backing fields are written directly so the setters do not see a mismatch partway
            // through, with width updated and height not, and clear the path just loaded.
            _heightPx = ImageFileSelection.ImageResolution.Height;

            OnPropertyChanged(nameof(WidthPx));
            OnPropertyChanged(nameof(HeightPx));
        }
    }
}
