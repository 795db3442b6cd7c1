/*
 * Holds the display values for one camera pair's calibration: its name, a reprojection error in
 * pixels and a coverage percentage, with the two numbers null until set. Each setter first
 * compares the new value with the stored one and raises PropertyChanged for that property only
 * when the value really changes.
 */
using System;
using System.ComponentModel;

namespace MideNia.Calibration.ViewModels.Steps;

public class DetectedCalibrationInfo : INotifyPropertyChanged
{
    private string? cameraPairName;
    private double? reprojectionErrorPx;
    private double? coveragePercent;

    public DetectedCalibrationInfo(string cameraPairName)
    {
        CameraPairName = cameraPairName;
    }

    public string? CameraPairName
    {
        get => cameraPairName;
        set
        {
            // Ordinal comparison counts a difference in case alone as a change, while null
            // replaced by null stays silent.
            if (string.Equals(cameraPairName, value, StringComparison.Ordinal))
            {
                return;
            }

            cameraPairName = value;
            OnPropertyChanged(nameof(CameraPairName));
        }
    }

    public double? ReprojectionErrorPx
    {
        get => reprojectionErrorPx;
        set
        {
            // Equals boxes both nullable doubles, so null against null and NaN against NaN both
            // count as equal and raise no event.
            if (Equals(reprojectionErrorPx, value))
            {
                return;
            }

            reprojectionErrorPx = value;
            OnPropertyChanged(nameof(ReprojectionErrorPx));
        }
    }

    public double? CoveragePercent
    {
        get => coveragePercent;
        set
        {
            if (Equals(coveragePercent, value))
            {
                return;
            }

            coveragePercent = value;
            OnPropertyChanged(nameof(CoveragePercent));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
