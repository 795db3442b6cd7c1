/*
 * Base view model for analog output settings. A subclass supplies the DTO through LoadDto.
 * LoadImpl stores that DTO and raises a change for every property. Validation always passes, and
 * the list of detected devices is ignored.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;

namespace MideNia.Outputs.ViewModels
{
    public abstract class AnalogOutputConfigurationViewModel<T> : OutputConfigurationViewModelBase<T>
        where T : AnalogOutputConfigurationDto, new()
    {
        public virtual int? DeviceId
        {
            get => Dto.DeviceId;
            set { Dto.DeviceId = value; OnPropertyChanged(); }
        }
        protected abstract Task<T> LoadDto();

        protected override async Task LoadImpl()
        {
            Dto = await LoadDto();
            OnPropertyChanged(string.Empty);
        }

        public override bool Validate()
        {
            return true;
        }

        public override void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
        }
    }
}
