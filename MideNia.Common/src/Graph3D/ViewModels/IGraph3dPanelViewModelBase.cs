using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Media3D;
using MideNia.Common.Measurement.ViewModels;
using HelixHelper.ViewModels;

namespace MideNia.Common.Graph3D.ViewModels;

/// <summary>
/// The 3-D graph of the probes; its view reports the camera and follows the offset and zoom
/// requests.
/// </summary>
public interface IGraph3dPanelViewModelBase : IMethodSpecificViewModel, INotifyPropertyChanged
{
    event EventHandler<OffsetCameraEventArgs> OffsetCamera;
    event EventHandler<ZoomExtentsEventArgs> ZoomExtents;
    ReadOnlyObservableCollection<IProbeVisual3dVm> Probes { get; }
    bool IsSuspended { get; set; }
    bool IsViewLoaded { get; set; }
    void SetCameraDirection(Vector3D cameraDirection, double? cameraFov, Matrix3D mvpMatrix);
}
