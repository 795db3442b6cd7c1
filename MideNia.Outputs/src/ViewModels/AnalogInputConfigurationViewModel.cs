/*
 * Abstract base for analog input device configuration view models: derived classes supply the
 * device name and type and implement loading, saving and connection testing, while this class
 * holds the current DTO, exposes IsActive and DeviceId from it and tracks the selected channel.
 * Load replaces the default DTO with the loaded one, then selects the first channel view model,
 * clears the last apply task and raises a change for every property. Whether the device may be
 * used is decided by the license manager's AnalogIO feature.
 */
using Nito.Mvvm;
using Prism.Commands;
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Dtos;
using MideNia.Common.Resources;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using Prism.Commands;
using Utils.Logger;

namespace MideNia.Outputs.ViewModels
{
    public abstract class AnalogInputConfigurationViewModel<T> : IInputDeviceConfigurationViewModel
        where T : class, IAnalogInputConfigurationDto, new()
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(AnalogInputConfigurationViewModel<T>));

        private AnalogInputChannelConfigurationViewModel _selectedChannelConfiguration;
        private readonly ILicenseManager _licenseManager;

        private T _dto;
        private NotifyTask _applyChangesNotifyTask;

        public abstract string DeviceName { get; }
        public abstract DetectionDeviceTypeDto DetectionDeviceType { get; }

        protected abstract Task<T> LoadDto();
        public abstract Task SaveChanges();
        public abstract Task TestConnection();

        protected AnalogInputConfigurationViewModel(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
            // A default T exists from construction, which the new() constraint allows, so IsActive
            // and DeviceId can be read before Load completes.
            Dto = new T();
            ChannelConfigs = new ObservableCollection<AnalogInputChannelConfigurationViewModel>();
            // Each execution replaces ApplyChangesNotifyTask with a new task, so the view binds to
            // the state of the most recent apply.
            ApplyChangesCommand = new DelegateCommand(() => ApplyChangesNotifyTask = this.CreateApplyChangesNotifyTask().WithLogger(Log));
        }

        protected T Dto
        {
            get => _dto;
            private set
            {
                if (Equals(_dto, value))
                {
                    return;
                }
                _dto = value;
                // IsActive and DeviceId read through Dto, so a new DTO must announce them as
                // changed.
                OnPropertyChanged(nameof(IsActive));
                OnPropertyChanged(nameof(DeviceId));
                OnPropertyChanged(nameof(Dto));
            }
        }
        public bool IsActive
        {
            get => Dto.IsActive;
            set
            {
                if (IsActive == value)
                {
                    return;
                }
                Dto.IsActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }
        /// <summary>
        /// Derived classes may override it.
        /// </summary>
        public virtual int? DeviceId
        {
            get => Dto.DeviceId;
            // There is no equality check here, so every assignment raises PropertyChanged, even
            // with the same value.
            set { Dto.DeviceId = value; OnPropertyChanged(); }
        }
        public ObservableCollection<AnalogInputChannelConfigurationViewModel> ChannelConfigs { get; }

        public AnalogInputChannelConfigurationViewModel SelectedChannelConfiguration
        {
            get => _selectedChannelConfiguration;
            set
            {
                if (Equals(_selectedChannelConfiguration, value))
                {
                    return;
                }
                _selectedChannelConfiguration = value;
                OnPropertyChanged(nameof(SelectedChannelConfiguration));
                // The newly selected channel re-raises all its properties so bound editors show
                // its DTO values.
                _selectedChannelConfiguration?.RefreshBinding();
            }
        }

        public NotifyTask ApplyChangesNotifyTask
        {
            get => _applyChangesNotifyTask;
            private set
            {
                if (Equals(_applyChangesNotifyTask, value))
                {
                    return;
                }
                _applyChangesNotifyTask = value;
                OnPropertyChanged(nameof(ApplyChangesNotifyTask));
            }
        }
        public ICommand ApplyChangesCommand { get; }

        public bool IsSupportedByLicense() => _licenseManager.IsFeatureAvailable(Feature.AnalogIO);
        public async Task Load()
        {
            Dto = await LoadDto();
            // Yields null when ChannelConfigs is empty.
            SelectedChannelConfiguration = ChannelConfigs.FirstOrDefault();
            ApplyChangesNotifyTask = null;
            // Raises a change for every property so all bindings refresh after the DTO is
            // replaced.
            OnPropertyChanged(string.Empty);
        }
        /// <summary>
        /// Validation always passes.
        /// </summary>
        public bool Validate() => true;

        public virtual void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
            // Nothing to update by default. Override this method in derived classes.
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
