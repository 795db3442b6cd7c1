/*
 * Exposes one analog input channel's digital value range for binding, writing each change straight
 * into the wrapped channel DTO and raising PropertyChanged; the display name joins the localized
 * channel word with the given number.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privenex.Application.Requests.Devices.Dtos;
using MideNia.Common.Resources;

namespace MideNia.Outputs.ViewModels
{
    public class AnalogInputChannelConfigurationViewModel : INotifyPropertyChanged
    {
        private readonly AnalogInputChannelConfigurationDto _dto;

        public AnalogInputChannelConfigurationViewModel(int channelNumber, AnalogInputChannelConfigurationDto dto)
        {
            Name = $"{Strings.Channel} {channelNumber}";
            // A null DTO is rejected here because every property reads and writes through it.
            _dto = dto ?? throw new ArgumentNullException(nameof(dto));
        }

        public string Name { get; }

        public double MinDigitalValue
        {
            get => _dto.MinDigitalValue;
            set
            {
                // Double equality treats NaN as unequal to itself, so assigning NaN always writes
                // and raises the notification.
                if (MinDigitalValue == value)
                {
                    return;
                }
                _dto.MinDigitalValue = value;
                OnPropertyChanged(nameof(MinDigitalValue));
            }
        }

        public double MaxDigitalValue
        {
            get => _dto.MaxDigitalValue;
            set
            {
                if (MaxDigitalValue == value)
                {
                    return;
                }
                _dto.MaxDigitalValue = value;
                OnPropertyChanged(nameof(MaxDigitalValue));
            }
        }

        /// <summary>
        /// An empty property name tells WPF bindings that all properties changed, so they re-read
        /// every value from the DTO.
        /// </summary>
        internal void RefreshBinding() => OnPropertyChanged(string.Empty);

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
