/*
 * Holds error values for a detected grid, where a null entry marks a missing value, and derives
 * the maximum, a text summary and a validity flag from them.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace MideNia.Calibration.ViewModels.Steps;

public class DetectedGridInfoLegacy : INotifyPropertyChanged
{
    private double?[] errors = Array.Empty<double?>();
    public double?[] Errors
    {
        get => errors;
        set
        {
            if (Equals(errors, value))
            {
                return;
            }

            errors = value;
            OnPropertyChanged(nameof(MaxError));
            OnPropertyChanged(nameof(ErrorsDescription));
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(Errors));
        }
    }

    /// <summary>
    /// Max over double? skips nulls and returns null for an empty or all-null array, which shows as
    /// 0.0; for example, {1.5, null, 2.25} gives 2.25.
    /// </summary>
    public double MaxError => Errors.Max() ?? 0.0;

    /// <summary>
    /// For example, {1.234} gives "1.23", and {1.5, null} gives "[1.50; -]".
    /// </summary>
    public string ErrorsDescription => Errors.Length switch
    {
        0 => "",
        1 => Errors[0]?.ToString("N2") ?? "-",
        _ => "[" + string.Join("; ", Errors.Select(item => item?.ToString("N2") ?? "-")) + "]"
    };

    /// <summary>
    /// An empty array counts as valid.
    /// </summary>
    public bool IsValid => Errors.All(error => error != null);

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
