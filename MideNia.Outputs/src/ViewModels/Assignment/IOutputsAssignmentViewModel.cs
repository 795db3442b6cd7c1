using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Outputs.ViewModels.Assignment
{
    /// <summary>
    /// Assigns a method's computed values to the channels of the running output devices.
    /// </summary>
    public interface IOutputsAssignmentViewModel
    {
        IReadOnlyList<string> MissingDeviceOrChannelNames { get; }

        Task InitializeDevicesAsync();

        void SetAssociatedOutputValues(OutputValueConfigsDto selectedOutputValueConfigsDto);

        bool CanCreateDto();

        OutputValueConfigsDto CreateDto();
    }
}
