/*
 * Extends the legacy calibration definition contract with a call that hands it a disposable list
 * of images.
 */
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.PostProcess.ViewModels.Steps
{
    public interface IOfflineCalibDefinitionVmLegacy : ICalibDefinitionVmLegacy
    {
        void SetCalibrationImages(DisposableList<ImageB> images);
    }
}
