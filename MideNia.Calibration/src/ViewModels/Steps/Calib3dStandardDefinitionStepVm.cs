/*
 * Defines the standard 3D definition step, which works on camera pairs and uses
 * IGridCalibrationService3D instances created through the mediator. Calibration settings and the
 * selected pair info come from the configuration step kept in the shared wizard data, so every
 * path that uses them throws if that step is missing. At construction the step registers itself in
 * the shared data as the definition step. When detection starts, the service for the selected pair
 * can reuse camera models from other pairs that share a camera and already have a 3D calibration.
 * Computing stores the pair's best detected grids before it returns the computed calibration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Infrastructure;
using MideNia.Calibration.Resources;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.DataTypes;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps;

public sealed class Calib3dStandardDefinitionStepVm : Calib3dDefinitionStepVmBase<Shared3dCalibrationWizardData,
                                                          IGridCalibrationService3D>,
                                                      ICalib3dStandardDefinitionStepVm
{
    private readonly IGridImagesProviderFactory _gridImagesProviderFactory;

    /// <summary>
    /// Passes the base two hull view models, one in the primary color and one in the secondary
    /// color.
    /// </summary>
    public Calib3dStandardDefinitionStepVm(ICameraControlViewModel cameraControlViewModel,
        IDeviceControlViewModel      deviceControlViewModel,
        IGridImagesProviderFactory   gridImagesProviderFactory,
        StepperWizardSharedDataLocator dataLocator,
        IDialogService   dialogService,
        IMediator        mediator,
        IUiUpdateTimer   uiTimer) : base(cameraControlViewModel,
        deviceControlViewModel,
        dataLocator,
        dialogService,
        mediator,
        uiTimer,
        new DetectedGridHullsViewModel(Common.Resources.Colors.DetectedHullsPrimaryColor),
        new DetectedGridHullsViewModel(Common.Resources.Colors.DetectedHullsSecondaryColor))
    {
        _gridImagesProviderFactory = gridImagesProviderFactory;
        // Registering here lets other steps reach this instance through the shared data as soon as
        // it is constructed.
        SharedData.DefinitionStep = this;
    }

    protected override RequiredSynchronizationStatus RequiredSynchronizationStatus =>
        RequiredSynchronizationStatus.RequiresEnabled;
    protected override bool                          IsAllowedAsModificationOfExisting => true;

    /// <summary>
    /// The original coordinate systems hold two entries per camera pair, so the pair at index 1
    /// shows entries 2 and 3; with no selection (index below 0) nothing is shown.
    /// </summary>
    protected override IReadOnlyList<CoordinateGridPointsDto> ShownOriginalCoordinateSystems => SelectedCameraIndex < 0
        ? null
        : new[] { OriginalCoordinateSystems[SelectedCameraIndex * 2],  OriginalCoordinateSystems[SelectedCameraIndex * 2 + 1] };


    protected override string CannotProceedNotComputedString => Strings.CannotProceedCalibrationNotComputed;
    protected override string AlreadyComputedTitleString     => Strings.CalibrationAlreadyComputed;
    protected override string AlreadyComputedString          => Strings.CalibrationAlreadyComputedMsg;
    protected override string ComputeSuccessString           => Strings.CalibrationComputed;
    public override     string NotComputedText               => Strings.CalibrationNotComputed;

    protected override Task<IReadOnlyList<ICameraInfo>> GetSelectedCameraInfo()
    {
        if (SharedData.ConfigurationStep == null)
            throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));
        return Task.FromResult<IReadOnlyList<ICameraInfo>>(SharedData.ConfigurationStep.SelectedPairInfo);
    }

    protected override CalibrationGridDecimationType GetInitialDecimationType()
    {
        if (SharedData.ConfigurationStep == null)
            throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));
        var settings = SharedData.ConfigurationStep.GetCalibrationSettings();
        // Casts the numeric decimation factor from the grid settings straight to the enum value.
        return (CalibrationGridDecimationType)settings.GridInfo.ResolutionDecimationFactor;
    }

    protected override async Task<IGridCalibrationService3D> CreateCalibrationServiceForCamera(ICameraInfo cameraInfo)
    {
        if (SharedData.ConfigurationStep == null)
            throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));
        var settings = SharedData.ConfigurationStep.GetCalibrationSettings();

        // The cast throws InvalidCastException unless the camera info is actually a
        // StereoCameraInfoDto.
        var request = new CreateStandardGridCalibrationService3D(_gridImagesProviderFactory.Create(cameraInfo),
            (StereoCameraInfoDto)cameraInfo, settings);
        return await Mediator.Send(request).ConfigureAwait(true);
    }

    protected override async Task OnStartDetectionCommandAsync()
    {
        if (AvailableCameras == null)
            throw new InvalidOperationException("Logic error - available camera pairs are not initialized.");

        // The base detection start runs before any camera model is reused below.
        await base.OnStartDetectionCommandAsync().ConfigureAwait(true);

        // Reuse the camera model of other camera pairs that share this camera
        foreach (var selectedCameraId in SelectedCamera.GetCameraIds())
            for (var i = 0; i < AvailableCameras.Count; i++)
            {
                var availableCamera = AvailableCameras[i];
                if (availableCamera == SelectedCamera) continue;

                if (!availableCamera.GetCameraIds().Contains(selectedCameraId)) continue;

                if (ComputedCalibrations[i] is not IComputedCalibration3D availableComputedCalibration3D) continue;
                SelectedCalibrationService.ReuseCameraModelFrom(availableComputedCalibration3D);
                // Stops at the first matching pair, so each camera id reuses at most one model,
                // taken from the lowest such index.
                break;
            }
    }

    protected override IComputedCalibration ComputeCalibration()
    {
        // Stores the best grids in the selected camera's slot before computing, so
        // DetectedGridsForAdjustment holds the grids that belong to this calibration.
        DetectedGridsForAdjustmentInternal[SelectedCameraIndex] = SelectedCalibrationService.GetBestDetectedGrids();
        return SelectedCalibrationService.ComputeAndGetCalibration();
    }
}
