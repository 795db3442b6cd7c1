/*
 * Adjustment wizard step for 3D calibration. It shows images on a canvas, exposes the adjusted
 * calibrations and holds editable alignment-grid rectangles.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Wizard;
using GalriNor.Types;
using GalriNor.Types.Geometry;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalib3dAdjustmentStepVm : IImageCanvasViewModel, INotifyPropertyChanged, IWizardStepVm
{
    IReadOnlyList<IComputedCalibration> AdjustedCalibrations { get; }
    IReadOnlyList<Rectangle2I> AlignmentGrids { get; set; }
}
