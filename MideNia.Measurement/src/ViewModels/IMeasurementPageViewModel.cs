/*
 * Page-level contract that exposes the view model of each output panel, together with flags that
 * control which optional views are visible. Callers read the panels through get-only properties.
 * They can switch the 3D graph, adjustable graph, spectrum and thermal device display on or off.
 */
using System.ComponentModel;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Graph.ViewModels;

namespace MideNia.Measurement.ViewModels
{
    /// <summary>
    /// Parent viewmodel of all viewmodels which deal with muliple output representations of measured data.
    /// </summary>
    public interface IMeasurementPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Get-only, unlike the shown-flags, so callers cannot change dimensionality through this
        /// contract.
        /// </summary>
        bool Is3D { get;}
        bool Is3DGraphShown { get; set; }

        bool IsAdjustableGraphShown { get; set; }
        
        bool IsSpectrumShown { get; set; }

        bool IsThermalDeviceShown { get; set; }
        
        int CameraOrPairCount { get; }

        IOptionsPanelViewModel OptionsPanelViewModel { get; }
        IRealTimeCameraPanelViewModel CameraPanelViewModel { get; }
        IGraphPanelViewModel GraphPanelViewModel { get; }
        IAdjustableGraphPanelViewModel AdjustableGraphPanelViewModel { get; }
        
        ISpectrumGraphPanelViewModel SpectrumPanelViewModel { get; }
        IGraph3dPanelViewModel Graph3dPanelViewModel { get; }
        IMeasurementToolsPanelViewModel MeasurementToolsPanelViewModel { get; }
        IOutputValuesPanelViewModel OutputValuesPanelViewModel { get; }
        
        ICameraControlViewModel CameraControlViewModel { get; }
        /// <summary>
        /// Takes the thermal device window's placement as integer left, top, width and height
        /// values.
        /// </summary>
        void SetThermalDeviceWindowPosition(int left, int top, int width, int height);
    }
}
