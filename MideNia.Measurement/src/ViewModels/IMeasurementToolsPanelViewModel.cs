/*
 * Contract for the measurement tools panel. It exposes commands for updating the reference, saving
 * or copying the method, reverting, post-processing and opening the two recorders. Read-only flags
 * report what the current state allows. It builds on the real-time method-specific contract, so it
 * also carries that contract's read-only and activation members.
 */
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;
using Prism.Commands;
using System.ComponentModel;
using System.Threading.Tasks;
using MideNia.Common.Devices;
using IActivatableViewModel = MideNia.Common.Controls.ViewModel.IActivatableViewModel;

namespace MideNia.Measurement.ViewModels
{
    public interface IMeasurementToolsPanelViewModel :
        IRealTimeMethodSpecificViewModel, IActivatableViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Every command has a setter, so the command instances can be replaced after the view
        /// model is created.
        /// </summary>
        DelegateCommand UpdateReferenceCommand { get; set; }
        DelegateCommand SaveMethodChangesCommand { get; set; }
        DelegateCommand SaveMethodCopyAsCommand { get; set; }
        DelegateCommand RevertChangesCommand { get; set; }
        DelegateCommand PostProcessMethodCommand { get; set; }

        DelegateCommand OpenDynamicRecorderCommand { get; set; }
        DelegateCommand OpenHighSpeedRecorderCommand { get; set; }

        bool CanUpdateReference { get; }
        bool CanStartMeasurement { get; }

        bool IsBatchComputingModeEnabled { get; }

        bool IsRealtimeExportActive { get; }

        bool IsDynamicRecordingSupported { get; }
        bool IsHighSpeedRecordingSupported { get; }
        
        MethodConfigViewModel MethodConfig { get; }
        IDeviceControlViewModel DeviceControlViewModel { get;}
         
        double CameraFps { get; set; }
      
        /// <summary>
        /// Completes with a bool, so callers must await it before acting on whether the IO device
        /// is available.
        /// </summary>
        Task<bool> CheckIoDeviceAvailabilityAsync();
    }
}
