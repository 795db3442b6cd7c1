/*
 * Shared contract for list tabs that notify property changes, delete the selected item and reload
 * their list.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace MideNia.Calibration.ViewModels;

public interface ICalibrationTabVm : INotifyPropertyChanged
{
    void DeleteSelectedItem();

    void RefreshList(string selectedItemId = null);

    Task RefreshListAsync(string selectedItemId = null);
}
