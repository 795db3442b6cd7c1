/*
 * Builds a view model for one input device channel from its DTO. It copies the channel names and
 * wraps the channel's default unit and description in a probe quantity item that uses the given
 * averaging time; IsSelected is the only state that changes later.
 */
using System;
using System.ComponentModel;
using PropertyChanged;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Options;

namespace MideNia.Outputs.ViewModels.Assignment
{
    public class InputChannelViewModel : INotifyPropertyChanged
    {
        public InputChannelViewModel(InputDeviceChannelDto dto, decimal defaultAveragingSec)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));

            Name = dto.Name;
            DeviceChannelName = dto.DeviceChannelName;
            // A missing default unit becomes "?", so the quantity item always receives a unit
            // string.
            var quantityItem = ComputedValueTypeDto.InputValue.ToComputedQuantityItem(dto.DefaultUnit ?? "?");
            ProbeValueQuantity = new ProbeComputedQuantityItem(DeviceChannelName, quantityItem)
            {
                AveragingSec = defaultAveragingSec,
                CustomDescription = dto.DefaultDescription
            };
        }

        public bool IsSelected { get; set; }

        public string Name { get; }

        public string DeviceChannelName { get; }

        public ProbeComputedQuantityItem ProbeValueQuantity { get; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
