/*
 * Change-notifying camera panel contract exposing a probes canvas plus settable flags for probe
 * deletion support, probe modification support and evaluation mode.
 */
using MideNia.Common.Canvas.ViewModels;

namespace MideNia.PostProcess.ViewModels
{
    public interface IPostProcessCameraPanelViewModel : ICameraPanelViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        IProbesCanvasViewModel ProbesCanvas { get; }
        bool IsProbeDeletionSupported { get; set; }
        bool IsProbeModificationSupported { get; set; }
        bool IsInEvaluationMode { get; set; }
    }
}
