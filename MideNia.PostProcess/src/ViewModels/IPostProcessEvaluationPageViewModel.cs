/*
 * Change-notifying evaluation page contract exposing its camera, graph, adjustable graph and
 * spectrum panels, with settable flags that choose whether the 3D graph, adjustable graph and
 * spectrum are shown.
 */
namespace MideNia.PostProcess.ViewModels
{
    public interface IPostProcessEvaluationPageViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        IPostProcessCameraPanelViewModel CameraPanelViewModel { get; }
        IGraphPanelViewModel GraphPanelViewModel { get; }
        IPostProcessAdjustableGraphPanelViewModel AdjustableGraphPanelViewModel { get; }
        IPostProcessSpectrumGraphPanelViewModel SpectrumPanelViewModel { get; }
        bool Is3DGraphShown { get; set; }
        bool IsAdjustableGraphShown { get; set; }
        bool IsSpectrumShown { get; set; }
    }
}
