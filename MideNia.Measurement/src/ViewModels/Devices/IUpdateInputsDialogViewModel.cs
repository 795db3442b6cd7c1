using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Dtos;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Measurement.ViewModels.Devices
{
    /// <summary>
    /// Dialog that chooses the input device channels a method records.
    /// </summary>
    public interface IUpdateInputsDialogViewModel : ICustomDialogViewModel
    {
        int ActiveDeviceCount { get; }
        Task InitializeDevicesAsync(string methodId);
        IEnumerable<ValueConfigDto> CreateDtos();
    }
}
