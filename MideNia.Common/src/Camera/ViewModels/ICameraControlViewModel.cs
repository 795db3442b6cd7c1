/*
 * Declares the camera-control contract. It extends IActivatableViewModel, so it is switched on and
 * off with its view, and INotifyPropertyChanged, so views can bind to it. Cameras come in through
 * SetAvailableCameras and one is chosen through SelectedCamera. The two events report a changed
 * selection and changed user AOIs. The AOI and shutter operations are asynchronous, and
 * SetSequentialLock receives its AsyncLock from outside.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Controls.ViewModel;
using GalriNor.Types.Geometry;

namespace MideNia.Common.Camera.ViewModels
{
    /// <summary>
    /// Frame rate, shutter and AOI control of the open cameras.
    /// </summary>
    public interface ICameraControlViewModel : IActivatableViewModel, INotifyPropertyChanged
    {
        event EventHandler SelectedCameraChanged;
        event EventHandler UserAoiChanged;
        bool IsAoiControlActive { get; }
        bool IsAutoShutterActive { get; set; }
        bool IsFpsRestrictedByAntiAliasing { get; set; }
        bool IsAoiSelectionVisible { get; set; }
        bool IsShutterIndependent { get; set; }
        bool IsIndependentShutterAvailable { get; set; }
        bool IsThermalRangeAdjustmentVisible { get; set; }
        Orientation Orientation { get; set; }
        double Fps { get; set; }

        /// <summary>
        /// The shutter of every open camera, in milliseconds.
        /// </summary>
        IReadOnlyList<double> ShutterMs { get; }
        bool SyncCameraAoi { get; set; }
        IReadOnlyList<Rectangle2I> UserAoIs { get; set; }
        IReadOnlyList<Rectangle2I> CurrentCameraAoIs { get; }
        ICameraInfo SelectedCamera { get; set; }
        int SelectedCameraOrPairIndex { get; }
        void SetAvailableCameras(IReadOnlyList<ICameraInfo> cameras);
        /// <summary>
        /// An AsyncLock can be held across await points, which a C# lock statement cannot.
        /// </summary>
        void SetSequentialLock(Nito.AsyncEx.AsyncLock sequentialLock);
        Task ApplyAoiIfNeeded();
        Task WaitForRunningAoiApplication();
        Task UpdateShutterMsFromCameraAsync();
        void Cleanup();
    }
}
