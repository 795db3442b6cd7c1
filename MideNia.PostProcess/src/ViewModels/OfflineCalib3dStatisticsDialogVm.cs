/*
 * Read-only dialog view model that formats grid detection statistics once, at construction:
 * detected pairs over total pairs (for example 7 / 9), and the average maximum reprojection error
 * with two decimals.
 */
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

using MideNia.PostProcess.Resources;

using Strings = MideNia.Common.Resources.Strings;

namespace MideNia.PostProcess.ViewModels
{
    public class OfflineCalib3dStatisticsDialogVm : ICustomDialogViewModel
    {
        public OfflineCalib3dStatisticsDialogVm(GridDetectionStats statistics)
        {
            DetectionScore = $"{statistics.DetectedPairCount} / {statistics.TotalPairCount}";
            AvgMaxReprojectionError = $"{statistics.AvgMaxReprojectionError:N2}";
        }

        public string DetectionScore { get; }

        public string AvgMaxReprojectionError { get; }

        bool ICustomDialogViewModel.ShowCustomCloseButton { get; set; }
        string ICustomDialogViewModel.CustomCloseButtonText { get; set; }
        public IDialogHost DialogHost { get; set; }

        /// <summary>
        /// Closing is never vetoed, whatever the dialog result.
        /// </summary>
        public bool OnClosing(DialogResult result)
        {
            return true;
        }
    }
}
