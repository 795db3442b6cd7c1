/*
 * Supplies the INotifyPropertyChanged part of the range selector.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MideNia.Measurement.ViewModels.HighSpeed;

public partial class DynamicRecordRangeSelectorViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters can call this without
    /// arguments.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
