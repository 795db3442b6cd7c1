/*
 * Grid-based calibration definition for offline images: it creates its calibration service through
 * the mediator, runs grid detection on file images for the cameras selected in the configuration
 * step, and keeps the single detected grid as DetectedGridInfo. InitializeAsync finishes the base
 * initialization before detecting, so the configuration step is in place when DetectGrid reads it.
 * Images handed over before a canvas exists are held as a retained copy. SetCanvas pushes that
 * copy to the canvas and then releases it, and Cleanup releases any copy still held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Wizard;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels.Steps;

public class OfflineCalibGridDefinitionVmLegacy : CalibGridDefinitionVmBaseLegacy, IOfflineCalibDefinitionVmLegacy
{
    #region Fields
    /// <summary>
    /// Images waiting for a canvas. This is non-null only between a SetCalibrationImages call made
    /// while ImageCanvas was null and the next SetCanvas or Cleanup, which dispose it and set it
    /// back to null.
    /// </summary>
    private DisposableList<ImageB> _calibrationImages;
    private DetectedGridInfoLegacy _detectedGridInfo;

    #endregion Fields

    #region Constructors

    /// <inheritdoc />
    public OfflineCalibGridDefinitionVmLegacy(IMediator mediator, IDialogService dialogService)
        : base(mediator, dialogService, null, null) { }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// A direct cast, so a base service of any other type throws InvalidCastException here. A null
    /// service stays null and is rejected in DetectGrid.
    /// </summary>
    private IOfflineGridCalibrationServiceLegacy GridCalibrationService => (IOfflineGridCalibrationServiceLegacy) base.CalibrationService;

    /// <inheritdoc />
    public DetectedGridInfoLegacy DetectedGridInfo
    {
        get => _detectedGridInfo;
        private set
        {
            if(Equals(_detectedGridInfo, value))
            {
                return;
            }

            _detectedGridInfo = value;
            // ConfirmDiscard is derived from this value, so its change is raised as well.
            OnPropertyChanged(nameof(ConfirmDiscard));
            OnPropertyChanged(nameof(DetectedGridInfo));
        }
    }

    /// <inheritdoc />
    public override bool ConfirmDiscard => DetectedGridInfo != null;

    #endregion Properties

    #region Methods

    /// <inheritdoc />
    public override void SetCanvas(IImageCanvasView imageCanvas)
    {
        base.SetCanvas(imageCanvas);
        // Nothing is pending: images were either never set or already went straight to an existing
        // canvas.
        if(_calibrationImages == null)
        {
            return;
        }

        // Pending images have nowhere to go if base.SetCanvas left ImageCanvas unset, so this
        // fails rather than dropping them.
        if(ImageCanvas == null)
        {
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");
        }

        // Disposed only after the canvas has taken the images, then cleared so a later SetCanvas
        // does not push them again.
        ImageCanvas.UpdateImages(_calibrationImages);
        _calibrationImages.Dispose();
        _calibrationImages = null;
    }

    /// <inheritdoc />
    public override async Task InitializeAsync(ICalib2dConfigurationStepVmLegacy configurationStep
                                               , IReadOnlyList<IComputedCameraModel> cameraModels
                                               , string originalCalibrationId)
    {
        // Detection runs only after base initialization, which receives the configuration step
        // that DetectGrid reads.
        await base.InitializeAsync(configurationStep, cameraModels, originalCalibrationId).ConfigureAwait(true);
        await DetectCameraCalibrationGridAsync().ConfigureAwait(true);
    }

    /// <inheritdoc />
    protected override async Task<ICalibrationService> CreateCalibrationServiceAsync(IReadOnlyList<CameraInfoDto> cameraInfoDtos
                                                                                     , CalibrationSettingsDto calibrationSettings
                                                                                     , IReadOnlyList<IComputedCameraModel> computedCameraModels)
    {
        var command = new CreateOfflineGridCalibrationServiceLegacy(cameraInfoDtos, calibrationSettings, computedCameraModels);
        return await Mediator.Send(command).ConfigureAwait(true);
    }

    /// <inheritdoc />
    public void SetCalibrationImages(DisposableList<ImageB> images)
    {
        if(images == null)
        {
            throw new ArgumentNullException(nameof(images));
        }

        // With a canvas already present the images are shown at once and nothing is kept, so the
        // caller's list is not referenced after return.
        if(ImageCanvas != null)
        {
            ImageCanvas.UpdateImages(images);
            return;
        }

        // The copy is retained before being stored because the caller may dispose its own list
        // right after this call, as ShowCalibrationImages does. An earlier pending copy is
        // replaced and disposed.
        var calibrationImages = images.ToRetainableList(false);
        calibrationImages.Retain();
        _calibrationImages?.Dispose();
        _calibrationImages = calibrationImages;
    }

    /// <inheritdoc />
    protected override string GetMissingCalibrationsWarning()
    {
        return Resources.Strings.CannotFinishCalibrationGridMissing;
    }

    /// <inheritdoc />
    protected override IReadOnlyList<DetectedGridInfoLegacy> GetDetectedGridInfos()
    {
        // Always exactly one entry, which is null before detection has run or after Cleanup.
        return new[] { DetectedGridInfo };
    }

    /// <inheritdoc />
    protected override async Task<GridDetectionResultDto> DetectGrid(decimal gridDistanceToReferencePlane)
    {
        if(CalibConfigurationStep?.SelectedCameraInfo == null || GridCalibrationService == null)
        {
            throw new InvalidOperationException("Configuration step has invalid state.");
        }

        // Example: selected cameras with ids A and B produce a detection request for [A, B], in
        // selection order.
        var selectedCameraIds = CalibConfigurationStep.SelectedCameraInfo.Select(o => o.CameraId).ToList();
        return await GridCalibrationService.DetectFileGridsAsync(gridDistanceToReferencePlane, selectedCameraIds).ConfigureAwait(true);
    }

    private async Task DetectCameraCalibrationGridAsync()
    {
        // An existing valid grid is replaced only if CanOverrideDetectedGridAsync agrees. A
        // missing or invalid one is overwritten without asking.
        if(DetectedGridInfo != null && DetectedGridInfo.IsValid)
        {
            if(!await CanOverrideDetectedGridAsync(false).ConfigureAwait(true))
            {
                return;
            }
        }

        // The result replaces the stored grid even when it is null or invalid. FireErrorsChanged
        // follows so that validation picks up the new grid.
        var task = DetectSingleGridAsync(0);
        var newGridInfo = await task.ConfigureAwait(true);
        DetectedGridInfo = newGridInfo;
        FireErrorsChanged();
    }

    /// <inheritdoc />
    public override void Cleanup()
    {
        base.Cleanup();
        // Clearing through the property also raises the ConfirmDiscard change, so a cleaned-up
        // step no longer asks for discard confirmation.
        DetectedGridInfo = null;
        _calibrationImages?.Dispose();
        _calibrationImages = null;
    }

    #endregion Methods
}
