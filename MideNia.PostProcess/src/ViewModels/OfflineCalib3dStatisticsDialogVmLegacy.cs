/*
 * Turns grid detection statistics into two display strings for a custom dialog. OnClosing always
 * returns true, so the dialog host may close it with any result.
 */
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.PostProcess.ViewModels;
public class OfflineCalib3dStatisticsDialogVmLegacy : ICustomDialogViewModel
{
    public OfflineCalib3dStatisticsDialogVmLegacy(GridDetectionStats statistics)
    {
        // Shows detected against total pairs, so 7 detected out of 9 reads "7 / 9". The N2 format
        // below rounds to two decimals with group separators, so 1234.567 shows as "1,234.57" in
        // an English culture.
        DetectionScore = $"{statistics.DetectedPairCount} / {statistics.TotalPairCount}";
        AvgMaxReprojectionError = statistics.AvgMaxReprojectionError.ToString("N2");
    }

    public string DetectionScore { get; }
    public string AvgMaxReprojectionError { get; }

    bool ICustomDialogViewModel.ShowCustomCloseButton { get; set; }
    string ICustomDialogViewModel.CustomCloseButtonText { get; set; }
    public IDialogHost DialogHost { get; set; }

    public bool OnClosing(DialogResult result) => true;
}
