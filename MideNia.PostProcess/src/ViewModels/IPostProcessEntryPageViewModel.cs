/*
 * Change-notifying entry page contract giving its camera panel, a 3D flag and a camera-or-pair
 * count.
 */
namespace MideNia.PostProcess.ViewModels
{
    public interface IPostProcessEntryPageViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        IPostProcessCameraPanelViewModel CameraPanelViewModel { get; }
        bool Is3D { get; }
        int CameraOrPairCount { get; }
    }
}
