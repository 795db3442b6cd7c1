/*
 * Shared contract for canvas-based definition steps. It covers a settable debug-mode flag, the
 * list of available cameras and editable alignment-grid rectangles.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Canvas;
using MideNia.Common.Wizard;
using GalriNor.Types;
using GalriNor.Types.Geometry;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalibDefinitionStepVm : IImageCanvasViewModel, INotifyPropertyChanged, IWizardStepVm
{
    bool IsDebugModeActive { get; set; }
    IReadOnlyList<ICameraInfo> AvailableCameras { get; }
    IReadOnlyList<Rectangle2I> AlignmentGrids { get; set; }
}
