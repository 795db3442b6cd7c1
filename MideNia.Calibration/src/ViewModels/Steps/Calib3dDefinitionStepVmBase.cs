/*
 * Sets up the shared start for 3D grid calibration definition steps, where each available camera
 * entry has its own slot for the stereo grids used for adjustment. InitializeAsync runs the base
 * initialization first. It then resets those slots to one empty entry per available camera. When
 * an existing calibration is being modified, it also loads that calibration's grid coordinate
 * systems through the mediator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Infrastructure;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps;

public abstract class Calib3dDefinitionStepVmBase<TData, TCalibrationService>(ICameraControlViewModel cameraControlViewModel,
        IDeviceControlViewModel deviceControlViewModel,
        StepperWizardSharedDataLocator dataLocator,
        IDialogService dialogService,
        IMediator mediator,
        IUiUpdateTimer uiTimer,
        params DetectedGridHullsViewModel[] cameraDetectedGridHulls)
    : CalibDefinitionStepVmBase<TData, TCalibrationService>(cameraControlViewModel, deviceControlViewModel, dataLocator, dialogService,
        mediator, uiTimer, cameraDetectedGridHulls),
    ICalib3dDefinitionStepVm where TData : class, ISharedCalibration3dWizardData where TCalibrationService : class, IGridCalibrationService
{
    /// <summary>
    /// Holds one entry per available camera, indexed like AvailableCameras, so derived steps can
    /// write by camera index; entries stay null until grids are stored for that camera.
    /// </summary>
    protected List<IDetectedStereoGrids> DetectedGridsForAdjustmentInternal { get; } = new();

    /// <summary>
    /// Exposes the same list read-only, so callers see slot updates without getting a way to add or
    /// remove slots.
    /// </summary>
    public IReadOnlyList<IDetectedStereoGrids> DetectedGridsForAdjustment => DetectedGridsForAdjustmentInternal;

    protected override async Task InitializeAsync()
    {
        // AvailableCameras is checked only after base initialization has finished.
        await base.InitializeAsync().ConfigureAwait(true);

        if (AvailableCameras == null)
            throw new InvalidOperationException("AvailableCameras must be specified.");

        DetectedGridsForAdjustmentInternal.Clear();
        // Fills the list with nulls so that indexed assignment works later; for example, three
        // available cameras give three null slots, and slot 1 can then be set directly.
        DetectedGridsForAdjustmentInternal.AddRange(new IDetectedStereoGrids[AvailableCameras.Count]);

        // If the calibration shall be refined, get grid coordinates from the original file
        if (IsModificationOfExisting)
        {
            if (SharedData.OriginalCalibrationId == null)
                throw new ArgumentNullException(nameof(SharedData.OriginalCalibrationId));

            var request = new GetGridCoordinateSystems3dForFile(SharedData.OriginalCalibrationId,
                null, null);
            // The loaded systems are stored before RefreshOriginalCoordinateSystemsIfAny runs, so
            // the refresh works on the systems from the original file.
            OriginalCoordinateSystems = await Mediator.Send(request).ConfigureAwait(true);
            RefreshOriginalCoordinateSystemsIfAny();
        }
    }
}
