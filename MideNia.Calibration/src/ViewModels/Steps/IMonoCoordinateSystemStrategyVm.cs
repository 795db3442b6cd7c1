/*
 * Activatable wizard step for a mono coordinate system strategy, exposing info texts with a
 * Material Design icon, the grid distance to the reference plane, validation errors with a
 * string-carrying ErrorsChanged event, and computed 2D calibrations.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;
using GalriNor.Types.Calibration;
using MaterialDesignThemes.Wpf;

namespace MideNia.Calibration.ViewModels.Steps;

public interface IMonoCoordinateSystemStrategyVm : IActivatableViewModel, IWizardStepVm
{
    event EventHandler<string>? ErrorsChanged;

    string? InfoLabel { get; }

    string? WorkingDistancesInfo { get; }

    string? PixelSizesInfo { get; }

    PackIconKind InfoIconKind { get; }

    double GridDistanceToReferencePlane { get; }

    string? GetValidationErrors();

    IReadOnlyList<IComputedCalibration2D> GetComputedCalibrations();
}
