/*
 * Backs a dialog for editing thermal camera parameters and builds a new DTO from the edited values
 * on request. It is filled either from a full parameters DTO, which shows the radiation fields
 * (emissivity, transmittance, ambient temperature), or from a mapped temperature range alone,
 * which hides them and leaves them at zero. Each setter raises PropertyChanged only on a real
 * change, and changing either range bound also announces the derived MappedTemperatureRange.
 * Closing is never refused.
 */
using System;
using System.ComponentModel;
using Privenex.Application.Requests.Cameras.Dtos;
using GalriNor.Types.Geometry;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Camera.ViewModels
{
    public class ChangeThermalParametersViewModel : ICustomDialogViewModel, INotifyPropertyChanged
    {
        private double mappedTemperatureMin;
        private double mappedTemperatureMax;
        private double emissivity;
        private double transmittance;
        /// <summary>
        /// Mirrors whether the DTO's nullable ambient temperature had a value; when false,
        /// AmbientTemperature keeps its number but CreateDto writes null.
        /// </summary>
        private bool ambientTemperatureEnabled;
        private double ambientTemperature;
        private bool showCustomCloseButton;
        private string customCloseButtonText;

        public ChangeThermalParametersViewModel(ThermalCameraParametersDto dto)
        {
            MappedTemperatureMin = dto.MappedTemperatureRange.Start;
            MappedTemperatureMax = dto.MappedTemperatureRange.End;
            Emissivity = dto.Emissivity;
            Transmittance = dto.Transmittance;
            // A null ambient temperature leaves the flag off and AmbientTemperature at 0; the
            // number is copied only when present.
            AmbientTemperatureEnabled = dto.AmbientTemperature != null;
            if (dto.AmbientTemperature != null)
                AmbientTemperature = dto.AmbientTemperature.Value;

            ShowRadiationParameters = true;
        }

        /// <summary>
        /// Only the range is set here, so Emissivity, Transmittance and AmbientTemperature stay 0
        /// and AmbientTemperatureEnabled stays false.
        /// </summary>
        public ChangeThermalParametersViewModel(Range2D mappedTemperatureRange)
        {
            MappedTemperatureMin = mappedTemperatureRange.Start;
            MappedTemperatureMax = mappedTemperatureRange.End;
            ShowRadiationParameters = false;
        }

        /// <summary>
        /// Built anew on every read from the two bounds as they stand, e.g. Min 20 and Max 80 give
        /// a range from 20 to 80.
        /// </summary>
        public Range2D MappedTemperatureRange => new Range2D(MappedTemperatureMin, MappedTemperatureMax);

        public double MappedTemperatureMin
        {
            get => mappedTemperatureMin;
            set
            {
                // Exact double comparison: assigning 20.0 when the value is already 20.0 raises
                // nothing.
                if (mappedTemperatureMin == value)
                    return;
                mappedTemperatureMin = value;
                // The derived range is announced too, so bindings to MappedTemperatureRange
                // refresh when only one bound changes.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MappedTemperatureRange)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MappedTemperatureMin)));
            }
        }

        public double MappedTemperatureMax
        {
            get => mappedTemperatureMax;
            set
            {
                if (mappedTemperatureMax == value)
                    return;
                mappedTemperatureMax = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MappedTemperatureRange)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MappedTemperatureMax)));
            }
        }

        public double Emissivity
        {
            get => emissivity;
            set
            {
                if (emissivity == value)
                    return;
                emissivity = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Emissivity)));
            }
        }

        public double Transmittance
        {
            get => transmittance;
            set
            {
                if (transmittance == value)
                    return;
                transmittance = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Transmittance)));
            }
        }

        public bool AmbientTemperatureEnabled
        {
            get => ambientTemperatureEnabled;
            set
            {
                if (ambientTemperatureEnabled == value)
                    return;
                ambientTemperatureEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AmbientTemperatureEnabled)));
            }
        }

        public double AmbientTemperature
        {
            get => ambientTemperature;
            set
            {
                if (ambientTemperature == value)
                    return;
                ambientTemperature = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AmbientTemperature)));
            }
        }

        /// <summary>
        /// Fixed at construction: true from the DTO constructor, false from the range-only one.
        /// </summary>
        public bool ShowRadiationParameters { get; }

        /// <summary>
        /// Explicit interface members are reachable only through ICustomDialogViewModel; nameof
        /// still yields the plain name "ShowCustomCloseButton" for the event.
        /// </summary>
        bool ICustomDialogViewModel.ShowCustomCloseButton
        {
            get => showCustomCloseButton;
            set
            {
                if (showCustomCloseButton == value)
                    return;
                showCustomCloseButton = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ICustomDialogViewModel.ShowCustomCloseButton)));
            }
        }

        string ICustomDialogViewModel.CustomCloseButtonText
        {
            get => customCloseButtonText;
            set
            {
                // Ordinal comparison, so two nulls count as equal and differently cased texts
                // count as different.
                if (string.Equals(customCloseButtonText, value, StringComparison.Ordinal))
                    return;
                customCloseButtonText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ICustomDialogViewModel.CustomCloseButtonText)));
            }
        }

        /// <summary>
        /// Plain auto-property that raises no change notification.
        /// </summary>
        IDialogHost ICustomDialogViewModel.DialogHost { get; set; }

        /// <summary>
        /// Accepts every result, so this view model never holds the dialog open.
        /// </summary>
        public bool OnClosing(DialogResult result)
        {
            return true;
        }

        /// <summary>
        /// Returns a new DTO on each call; with AmbientTemperatureEnabled false and
        /// AmbientTemperature 25, the DTO gets null, and after the range-only constructor the
        /// radiation values are the zeros left there.
        /// </summary>
        public ThermalCameraParametersDto CreateDto()
        {
            return new ThermalCameraParametersDto
            {
                MappedTemperatureRange = new Range2D(MappedTemperatureMin, MappedTemperatureMax),
                Emissivity = Emissivity,
                Transmittance = Transmittance,
                AmbientTemperature = AmbientTemperatureEnabled ? AmbientTemperature : null
            };
        }

        /// <summary>
        /// Applied to the event's backing field, this keeps subscribed handlers out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
