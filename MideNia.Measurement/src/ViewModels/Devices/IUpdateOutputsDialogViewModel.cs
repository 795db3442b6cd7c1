using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Dtos;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Measurement.ViewModels.Devices
{
    /// <summary>
    /// Dialog that assigns the method's values to output device channels.
    /// </summary>
    public interface IUpdateOutputsDialogViewModel : ICustomDialogViewModel
    {
        Task InitializeAsync(OutputValueConfigsDto probeOutputValueConfigs);
        OutputValueConfigsDto CreateDto();
    }
}
