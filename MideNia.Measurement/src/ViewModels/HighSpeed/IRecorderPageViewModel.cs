/*
 * Declares the recorder page contract and its panels. Most panels are a base interface with empty
 * dynamic and high-speed variants that only mark which recorder an implementation belongs to; the
 * high-speed storage panel is the only variant that adds members. The page exposes its four
 * panels, back and save commands and the stored moment count, and it takes part in Prism's
 * navigation confirmation through IConfirmNavigationRequest. The range selector raises
 * SelectedValueChanged with an int, and the camera panel shows images by time-moment index on the
 * IRecorderCameraPanelView it is handed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Measurement.ViewModels;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using Prism.Regions;

namespace MideNia.Measurement.ViewModels.HighSpeed
{
    /// <summary>
    /// A recorder page: tools, record range, camera and (high-speed only) storage panels.
    /// </summary>
    public interface IRecorderPageViewModel : IConfirmNavigationRequest, INotifyPropertyChanged
    {
        /// <summary>
        /// Every page exposes a storage panel, though only the high-speed variant declares storage
        /// members.
        /// </summary>
        IRecorderToolsPanelViewModel ToolsPanel { get; }
        IRecorderRangeSelectorViewModel RecordRangeSelector { get; }
        IRecorderCameraPanelViewModel CameraPanel { get; }
        IRecorderStorageControlPanelViewModel StorageControlPanel { get; }
        ICommand NavigateBackCommand { get; }
        ICommand SaveRecordCommand { get; }
        int StoredTimeMomentCount { get; }
    }

    /// <summary>
    /// The empty interfaces give the dynamic and high-speed pages distinct types that share one
    /// contract.
    /// </summary>
    public interface IDynamicRecorderPageViewModel : IRecorderPageViewModel { }

    public interface IHighSpeedRecorderPageViewModel : IRecorderPageViewModel { }

    public interface IRecorderToolsPanelViewModel : IMethodSpecificViewModel, INotifyPropertyChanged
    {
        bool IsRecordingRunning { get; }
    }

    public interface IDynamicToolsPanelViewModel : IRecorderToolsPanelViewModel { }

    public interface IHighSpeedToolsPanelViewModel : IRecorderToolsPanelViewModel { }

    public interface IRecorderRangeSelectorViewModel : IMethodSpecificViewModel
    {
        event EventHandler<int> SelectedValueChanged;
        IntegerRange SelectedRange { get; }
    }

    public interface IDynamicRecordRangeSelectorViewModel : IRecorderRangeSelectorViewModel { }

    public interface IHighSpeedRecordRangeSelectorViewModel : IRecorderRangeSelectorViewModel { }

    public interface IRecorderCameraPanelViewModel : IMethodSpecificViewModel
    {
        void SetCanvas(IRecorderCameraPanelView imageCanvas);
        Task ShowImages(int timeMomentIndex);
    }

    public interface IDynamicCameraPanelViewModel : IRecorderCameraPanelViewModel { }

    public interface IHighSpeedCameraPanelViewModel : IRecorderCameraPanelViewModel { }

    public interface IRecorderStorageControlPanelViewModel : IMethodSpecificViewModel, INotifyPropertyChanged { }

    public interface IHighSpeedStorageControlPanelViewModel : IRecorderStorageControlPanelViewModel
    {
        bool IsRecordStored { get; }
        bool IsImageMemorySelected { get; }
    }

    /// <summary>
    /// The canvas of a recorder camera panel.
    /// </summary>
    public interface IRecorderCameraPanelView
    {
        /// <summary>
        /// These members mirror the image members of IImageCanvasView, so a recorder panel depends
        /// only on rotation, image initialization, image updates and zoom.
        /// </summary>
        ImageCanvasRotationDto CanvasRotation { get; set; }
        void InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingShownCameras = false);
        void UpdateImages(IReadOnlyList<ImageB> images);
        void ResetZoom();
    }
}
