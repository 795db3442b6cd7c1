/*
 * Combines the calibration-definition and image-canvas view model contracts and adds a way to hand
 * it calibration images.
 */
using MideNia.Common.Canvas;
using MideNia.Calibration.ViewModels.Steps;
using GalriNor.Types.Utilities;

namespace MideNia.PostProcess.ViewModels.Steps;

public interface IOfflineCalibDefinitionVm : ICalibDefinitionVm, IImageCanvasViewModel
{ 
    void SetCalibrationImages(DisposableList<GalriNor.Types.Grid.ImageB> images);
}
