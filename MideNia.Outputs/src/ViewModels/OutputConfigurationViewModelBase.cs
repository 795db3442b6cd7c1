/*
 * Base class for output device configuration view models: it holds the configuration DTO, the
 * active flag and a start-failure flag, and raises change notifications for the bound view.
 * Derived classes supply loading, saving, validation, applying and the running-state query. Load
 * clears the previous apply task, lets LoadImpl fill the DTO, then sets IsActive from IsRunning.
 * FailedOnApplicationStart drives BackgroundBrush and is cleared when the device becomes active or
 * when RunOnApplicationStart changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Privenex.Application.Requests.Devices.Dtos;
using MideNia.Outputs.Resources;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Privenex.WpfUtils.Tasks;
using Nito.Mvvm;
using Prism.Commands;
using Utils.Logger;

namespace MideNia.Outputs.ViewModels
{
    public abstract class OutputConfigurationViewModelBase<T> : IOutputDeviceConfigurationViewModel
        where T : OutputDeviceConfigurationDto, new()
    {
        private bool _isActive;
        private NotifyTask _applyChangesNotifyTask;
        /// <summary>
        /// Starts as a new T, which the new() constraint allows, so RunOnApplicationStart can be
        /// read before Load supplies the real DTO.
        /// </summary>
        private T _dto = new T();

        /// <inheritdoc />
        public abstract string DeviceName { get; }

        /// <inheritdoc />
        public abstract DetectionDeviceTypeDto DetectionDeviceType { get; }

        /// <inheritdoc />
        public abstract void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices);

        protected abstract Task LoadImpl();
        public event PropertyChangedEventHandler PropertyChanged;
        public abstract Task SaveChanges();
        public abstract bool Validate();
        public abstract Task ApplyConfiguration();
        public abstract Task<bool> IsRunning();

        protected OutputConfigurationViewModelBase()
        {
            ApplyChangesCommand = new DelegateCommand(() =>
            {
                // Each run replaces the previous NotifyTask, so the view tracks only the latest
                // apply and its logged outcome.
                ApplyChangesNotifyTask = this.CreateApplyChangesNotifyTask().WithLogger(Log);
            });
        }

        protected T Dto
        {
            get => _dto;
            set
            {
                if (Equals(_dto, value))
                {
                    return;
                }

                _dto = value;
                // RunOnApplicationStart reads through Dto, so swapping the DTO must re-announce
                // it.
                OnPropertyChanged(nameof(RunOnApplicationStart));
                OnPropertyChanged(nameof(Dto));
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                {
                    return;
                }

                _isActive = value;
                OnPropertyChanged(nameof(IsActive));

                // Becoming active clears the start-failure mark; turning inactive leaves the mark
                // unchanged.
                if(value)
                {
                    FailedOnApplicationStart = false;
                }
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

        /// <summary>
        /// Falls back to dark red when the theme resource is missing or is not a SolidColorBrush.
        /// </summary>
        public SolidColorBrush BackgroundBrush => 
            FailedOnApplicationStart ? System.Windows.Application.Current.FindResource("MaterialDesign.Brush.ValidationError") as SolidColorBrush ?? Brushes.DarkRed : Brushes.Transparent;

        private bool _failedOnApplicationStart;
        public bool FailedOnApplicationStart
        {
            get => _failedOnApplicationStart;
            set
            {
                if (_failedOnApplicationStart == value)
                {
                    return;
                }

                _failedOnApplicationStart = value;
                // BackgroundBrush is computed from this flag, so its binding is refreshed too.
                OnPropertyChanged(nameof(BackgroundBrush));
                OnPropertyChanged(nameof(FailedOnApplicationStart));
            }
        }

        public bool RunOnApplicationStart
        {
            get => Dto.RunOnApplicationStart;
            set
            {
                if (RunOnApplicationStart == value)
                {
                    return;
                }

                Dto.RunOnApplicationStart = value;
                // Changing the start setting dismisses an earlier start failure.
                FailedOnApplicationStart = false;
                OnPropertyChanged(nameof(RunOnApplicationStart));
            }
        }

        public bool IsSupportedByLicense() => true;

        public async Task Load()
        {
            // Cleared first so the outcome of an earlier apply is not shown for the newly loaded
            // configuration.
            ApplyChangesNotifyTask = null;
            await LoadImpl();
            // IsActive comes from the device's current running state rather than the stored DTO; a
            // true result also clears FailedOnApplicationStart.
            IsActive = await IsRunning();
        }

        private static readonly ILogger Log = LogManager.GetLogger(typeof(OutputConfigurationViewModelBase<T>));
        /// <summary>
        /// The default command does nothing and reports CanExecute false until a derived class
        /// assigns another one through the protected setter.
        /// </summary>
        private ICommand _runPrivenexApiClient = new DelegateCommand(() => { }, () => false);

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ICommand RunPrivenexApiClient
        {
            get => _runPrivenexApiClient;
            protected set
            {
                if (Equals(_runPrivenexApiClient, value))
                {
                    return;
                }

                _runPrivenexApiClient = value;
                OnPropertyChanged(nameof(RunPrivenexApiClient));
            }
        }
    }
}
