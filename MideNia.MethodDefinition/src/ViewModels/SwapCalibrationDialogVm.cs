/*
 * Holds the data for a dialog in which the user picks one calibration from a fixed list, starting
 * from the given current selection. OnClosing accepts every result, so closing is never blocked.
 */
using System.Collections.Generic;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.MethodDefinition.ViewModels
{
    public class SwapCalibrationDialogVm : ICustomDialogViewModel
    {
        public SwapCalibrationDialogVm(IReadOnlyList<string> availableCalibrations, string selectedCalibration)
        {
            AvailableCalibrations = availableCalibrations;
            // The selection is settable so the dialog can change it, while the list of
            // calibrations is fixed at construction.
            SelectedCalibrationId = selectedCalibration;
        }

        public IReadOnlyList<string> AvailableCalibrations { get; }
        public string? SelectedCalibrationId { get; set; }

        public bool ShowCustomCloseButton { get; set; }
        public string? CustomCloseButtonText { get; set; }
        public IDialogHost? DialogHost { get; set; }

        public bool OnClosing(DialogResult result)
        {
            return true;
        }
    }
}
