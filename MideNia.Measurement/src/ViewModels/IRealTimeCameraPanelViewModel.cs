/*
 * Merges the camera canvas, video recorder canvas, activation and real-time method contracts into
 * one panel contract, adding only a read-only flag for a running video export.
 */
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;
using ICameraPanelViewModel = MideNia.Common.Canvas.ViewModels.ICameraPanelViewModel;
using IVideoRecorderCanvasViewModel = MideNia.Common.Canvas.IVideoRecorderCanvasViewModel;

namespace MideNia.Measurement.ViewModels
{
    public interface IRealTimeCameraPanelViewModel : ICameraPanelViewModel, IVideoRecorderCanvasViewModel,
        IActivatableViewModel,
        IRealTimeMethodSpecificViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        bool IsVideoExportRunning { get; }
    }
}
