/*
 * Change-notifying, method-specific tools panel contract. Three settable commands start, open and
 * stop a video export, whose state appears in IsVideoExportInProgress and ProgressValue; read-only
 * flags describe saved results and navigation, and SetResultsInfo passes in the available result
 * names along with the selected one.
 */
using System.Collections.Generic;
using System.Windows.Input;
using MideNia.Common.Measurement.ViewModels;

namespace MideNia.PostProcess.ViewModels
{
    public interface IMeasurementToolsPanelViewModel : IMethodSpecificViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        ICommand ExportVideoCommand { get; set; }
        ICommand OpenExportedVideoCommand { get; set; }
        ICommand StopVideoExportCommand { get; set; }
        string SelectedResults { get; }
        bool IsMethodResultsOnly { get; }
        bool AreAnyResultsSaved { get; }
        bool IsNavigatingToEntryPage { get; }
        bool IsNavigatingToRealTimeMethod { get; set; }
        bool IsVideoExportInProgress { get; set; }
        int ProgressValue { get; set; }
        void SetResultsInfo(IReadOnlyList<string> availableResults, string selectedResults);
    }
}
