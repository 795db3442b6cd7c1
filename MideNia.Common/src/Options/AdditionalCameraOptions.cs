/*
 * Holds one camera's gain range and sensor-shading calibration state for the UI, filled from
 * AdditionalCameraOptionsDto. OnActivate loads the DTO and marks calibration required when the
 * camera supports it. NotifyCameraParametersChanged then raises that requirement again whenever
 * frame rate or shutter times differ from the last seen, and OnDeactivate forgets those values.
 * CalibrateShadingCommand sends the request through the mediator under a progress dialog and
 * clears the requirement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Dtos;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using MathNet.Numerics;
using MediatR;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Common.Options
{
    public class AdditionalCameraOptions : INotifyPropertyChanged
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(AdditionalCameraOptions));

        /// <summary>
        /// Last frame rate and shutter list passed to NotifyCameraParametersChanged; null means
        /// none seen since construction or OnDeactivate.
        /// </summary>
        private double? _lastKnownFps;
        private IReadOnlyList<double> _lastKnownShutterMs;

        public AdditionalCameraOptions(IMediator mediator, IDialogService dialogService)
        {
            // DelegateCommand's execute delegate is synchronous, so the calibration task is handed
            // to WithLogger rather than awaited; ObservesProperty makes Prism re-query CanExecute
            // whenever IsShadingCalibrationSupported raises PropertyChanged.
            CalibrateShadingCommand = new DelegateCommand(
                    () =>
                    {
                        OnCalibrateShadingAsync(mediator, dialogService).WithLogger(Log, dialogService);
                    },
                    () => IsShadingCalibrationSupported)
                .ObservesProperty(() => IsShadingCalibrationSupported);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Computed, so the setters of both IsGainSupported and IsShadingCalibrationSupported raise
        /// a change for it.
        /// </summary>
        public bool IsVisible => IsGainSupported || IsShadingCalibrationSupported;

        private bool _isGainSupported;
        public bool IsGainSupported
        {
            get { return _isGainSupported; }
            private set
            {
                if (_isGainSupported == value) return;
                _isGainSupported = value;
                OnPropertyChanged(() => IsVisible);
                OnPropertyChanged(() => IsGainSupported);
            }
        }

        /// <summary>
        /// False when the range is empty, e.g. min 0 and max 0; both range setters raise a change
        /// for it.
        /// </summary>
        public bool GainEnabled => GainMin < GainMax;

        private double _gain;
        public double Gain
        {
            get { return _gain; }
            set
            {
                if (_gain == value) return;
                _gain = value;
                OnPropertyChanged(() => Gain);
            }
        }

        private double _gainMin;
        public double GainMin
        {
            get { return _gainMin; }
            private set
            {
                if (_gainMin == value) return;
                _gainMin = value;
                OnPropertyChanged(() => GainEnabled);
                OnPropertyChanged(() => GainMin);
            }
        }

        private double _gainMax;
        public double GainMax
        {
            get { return _gainMax; }
            private set
            {
                if (_gainMax == value) return;
                _gainMax = value;
                OnPropertyChanged(() => GainEnabled);
                OnPropertyChanged(() => GainMax);
            }
        }

        private bool _isShadingCalibrationSupported;
        public bool IsShadingCalibrationSupported
        {
            get { return _isShadingCalibrationSupported; }
            private set
            {
                if (_isShadingCalibrationSupported == value) return;
                _isShadingCalibrationSupported = value;
                OnPropertyChanged(() => IsVisible);
                OnPropertyChanged(() => IsShadingCalibrationSupported);
            }
        }

        private bool _isShadingCalibrationRequired;
        public bool IsShadingCalibrationRequired
        {
            get { return _isShadingCalibrationRequired; }
            private set
            {
                if (_isShadingCalibrationRequired == value) return;
                _isShadingCalibrationRequired = value;
                OnPropertyChanged(() => IsShadingCalibrationRequired);
            }
        }

        private bool _isAutomatedShadingCalibrationSupported;
        public bool IsAutomatedShadingCalibrationSupported
        {
            get { return _isAutomatedShadingCalibrationSupported; }
            private set
            {
                if (_isAutomatedShadingCalibrationSupported == value) return;
                _isAutomatedShadingCalibrationSupported = value;
                OnPropertyChanged(() => IsAutomatedShadingCalibrationSupported);
            }
        }

        public ICommand CalibrateShadingCommand { get; }

        public void OnActivate(AdditionalCameraOptionsDto dto)
        {
            UpdateFromDto(dto);

            // Runs after UpdateFromDto, which leaves this flag alone, so each activation of a
            // camera that supports shading starts with calibration required.
            IsShadingCalibrationRequired = dto.IsShadingCalibrationSupported;
        }

        public void OnDeactivate()
        {
            _lastKnownFps = null;
            _lastKnownShutterMs = null;
        }

        /// <summary>
        /// Sets Gain before its range and does not clamp it, so Gain can sit outside
        /// GainMin..GainMax if the DTO holds such values.
        /// </summary>
        public void UpdateFromDto(AdditionalCameraOptionsDto dto)
        {
            IsGainSupported = dto.IsGainSupported;
            Gain = dto.Gain.Value;
            GainMin = dto.Gain.Min;
            GainMax = dto.Gain.Max;

            IsShadingCalibrationSupported = dto.IsShadingCalibrationSupported;
            IsAutomatedShadingCalibrationSupported = dto.IsAutomatedShadingCalibrationSupported;
        }
        /// <summary>
        /// Only ever sets the requirement, never clears it, and unsupported cameras return before
        /// anything is recorded. Example: after activation _lastKnownFps is null, so a first call
        /// with 30 fps and [10, 20] sets it. A later call with an AlmostEqual fps and an equal [10,
        /// 20] leaves it alone, while [10] would set it again.
        /// </summary>
        public void NotifyCameraParametersChanged(double fps, IReadOnlyList<double> shutterMs)
        {
            if (!IsShadingCalibrationSupported) return;

            if (!_lastKnownFps.HasValue ||
                    !_lastKnownFps.Value.AlmostEqual(fps) ||
                    _lastKnownShutterMs == null ||
                    !shutterMs.SequenceEqual(_lastKnownShutterMs))
            {
                IsShadingCalibrationRequired = true;
            }

            // Stored even when nothing differed, so the next call compares against this call's
            // values; the list is kept as given.
            _lastKnownFps = fps;
            _lastKnownShutterMs = shutterMs;
        }

        private async Task OnCalibrateShadingAsync(IMediator mediator, IDialogService dialogService)
        {
            // Cameras without automated calibration get an info dialog first; it is awaited, and
            // calibration runs afterwards however it was closed.
            if (!IsAutomatedShadingCalibrationSupported)
            {
                await dialogService.ShowInfo(Strings.Info, Strings.CalibrateShadingInfo);
            }

            await CalibrateShadingAsync(mediator, dialogService);
        }

        /// <summary>
        /// Public so callers can calibrate without the info step; the progress dialog is disposed
        /// when the block exits, and if Send throws the requirement stays set.
        /// </summary>
        public async Task CalibrateShadingAsync(IMediator mediator, IDialogService dialogService)
        {
            using (dialogService.ShowProgressDialog(Strings.CalibratingSensorShading))
            {
                await mediator.Send(new CalibrateCameraSensorShading());
                IsShadingCalibrationRequired = false;
            }
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The expression must be a plain member access such as () => Gain; any other body
            // makes this cast throw.
            var propertyName = ((MemberExpression)propertyExpression.Body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
