/*
 * Provides offline grid-based calibration definition on top of CalibGridDefinitionVmBase, passing
 * null for the base's two trailing dependencies. Its calibration service comes from a
 * CreateOfflineGridCalibrationService request sent through the mediator. Grids are detected from
 * files for the cameras selected in the configuration step. InitializeAsync runs the base
 * initialization and then one detection, which first checks before replacing a grid that is
 * already valid. Images can arrive before a canvas exists; they are then held and handed to the
 * canvas in SetCanvas, after which the held list is disposed.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;
using MideNia.PostProcess.Resources;

namespace MideNia.PostProcess.ViewModels.Steps
{
    public class OfflineCalibGridDefinitionVm : CalibGridDefinitionVmBase, IOfflineCalibDefinitionVm
    {
        private DisposableList<ImageB> _calibrationImages;
        private DetectedGridInfo _detectedGridInfo;

        public OfflineCalibGridDefinitionVm(IMediator mediator, IDialogService dialogService) : base(mediator, dialogService, null, null)
        {
        }

        /// <summary>
        /// Casts the base service: a service of another kind throws InvalidCastException, while a
        /// null service stays null and is caught by the guard in DetectGrid.
        /// </summary>
        private IOfflineGridCalibrationService GridCalibrationService => (IOfflineGridCalibrationService)CalibrationService;

        public DetectedGridInfo DetectedGridInfo
        {
            get => _detectedGridInfo;
            private set
            {
                if (Equals(_detectedGridInfo, value) == true)
                {
                    return;
                }

                _detectedGridInfo = value;
                // ConfirmDiscard is derived from DetectedGridInfo, so it is raised again on each
                // change.
                OnPropertyChanged(nameof(ConfirmDiscard));
                OnPropertyChanged(nameof(DetectedGridInfo));
            }
        }

        public override bool ConfirmDiscard => DetectedGridInfo != null;

        public override void SetCanvas(IImageCanvasView imageCanvas)
        {
            base.SetCanvas(imageCanvas);

            if (_calibrationImages == null)
            {
                return;
            }

            // Images are pending but the base left no canvas; throwing here keeps them from being
            // silently dropped.
            if (ImageCanvas == null) throw new InvalidOperationException("Logic error - image canvas must be initialized.");

            ImageCanvas.UpdateImages(_calibrationImages);

            // Once handed to the canvas the held list is released and cleared, so a later
            // SetCanvas does not push it again.
            _calibrationImages.Dispose();
            _calibrationImages = null;
        }

        public override async Task InitializeAsync(ICalib2dConfigurationStepVm configurationStep,
                                                   ICalib2dCalibrationMethodStepVm calibrationMethodStep,
                                                   IReadOnlyList<IComputedCalibration> cameraModels,
                                                   string originalCalibrationId)
        {
            await base.InitializeAsync(configurationStep, calibrationMethodStep, cameraModels, originalCalibrationId).ConfigureAwait(true);
            await DetectCameraCalibrationGridAsync().ConfigureAwait(true);
        }

        protected override async Task<ICalibrationService> CreateCalibrationServiceAsync(IReadOnlyList<CameraInfoDto> cameraInfoDtos,
                                                                                         CalibrationSettingsDto calibrationSettings,
                                                                                         IReadOnlyList<IComputedCalibration> computedCameraModels)
        {
            var request = new Privenex.Application.Requests.Calibration.Commands.CreateOfflineGridCalibrationService(cameraInfoDtos, calibrationSettings);
            return await Mediator.Send(request).ConfigureAwait(true);
        }

        public void SetCalibrationImages(DisposableList<ImageB> images)
        {
            if (images == null) throw new ArgumentNullException(nameof(images));

            // With a canvas present the images go straight to it and this object holds nothing.
            if (ImageCanvas != null)
            {
                ImageCanvas.UpdateImages(images);
                return;
            }

            // Without a canvas a retained list is kept until SetCanvas; any list held from an
            // earlier call is disposed, so only the newest set waits.
            var retainedImages = images.ToRetainableList(false);
            retainedImages.Retain();

            _calibrationImages?.Dispose();
            _calibrationImages = retainedImages;
        }

        protected override string GetMissingCalibrationsWarning() => Strings.CannotFinishCalibrationGridMissing;

        protected override IReadOnlyList<DetectedGridInfo> GetDetectedGridInfos()
        {
            // Holds exactly one entry, which is null if no detection has run yet.
            return new[] { DetectedGridInfo };
        }

        protected override async Task<GridDetectionResultDto> DetectGrid(decimal gridDistanceToReferencePlane)
        {
            if (CalibConfigurationStep?.SelectedCameraInfo == null || GridCalibrationService == null)
            {
                throw new InvalidOperationException("Configuration step has invalid state.");
            }

            // Only the ids of cameras chosen in the configuration step are passed to file grid
            // detection.
            List<string> selectedCameraIds = CalibConfigurationStep.SelectedCameraInfo.Select(o => o.CameraId).ToList();

            return await GridCalibrationService.DetectFileGridsAsync(gridDistanceToReferencePlane, selectedCameraIds).ConfigureAwait(true);
        }

        private async Task DetectCameraCalibrationGridAsync()
        {
            if (DetectedGridInfo != null && DetectedGridInfo.IsValid == true)
            {
                // An existing valid grid is replaced only if CanOverrideDetectedGridAsync allows
                // it; otherwise it is kept and detection is skipped.
                bool shouldOverride = await CanOverrideDetectedGridAsync(false).ConfigureAwait(true);
                if (shouldOverride == false)
                {
                    return;
                }
            }

            DetectedGridInfo = await DetectSingleGridAsync(0).ConfigureAwait(true);
            // Raised after the new grid is stored so that validation reflects it.
            FireErrorsChanged();
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // Setting null through the property also raises the ConfirmDiscard notification.
            DetectedGridInfo = null;
            _calibrationImages?.Dispose();
            _calibrationImages = null;
        }
    }
}
