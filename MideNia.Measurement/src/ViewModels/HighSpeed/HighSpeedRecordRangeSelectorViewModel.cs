/*
 * Holds the frame selection for recorded high-speed images: the current frame and an inclusive
 * start/end range chosen with seek and set-range commands. Activation reads the camera setup to
 * get the size of one time moment, then sets the bounds from the recorded image count. Recorder
 * notifications clear the range while recording runs and restore it when recording stops. Bounds
 * and range use -1 to mean no recording, and SelectedRange turns that state into an empty range.
 * Changes to the current frame are reported through SelectedValueChanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.HighSpeed.Notifications;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Infrastructure;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Geometry;
using MediatR;
using PropertyChanged;
using Utils.Common.Extensions;
using Utils.Logger;
using Prism.Commands;

namespace MideNia.Measurement.ViewModels.HighSpeed
{
    /// <inheritdoc cref="IHighSpeedRecordRangeSelectorViewModel"/>
    [AddINotifyPropertyChangedInterface]
    public class HighSpeedRecordRangeSelectorViewModel : IHighSpeedRecordRangeSelectorViewModel
    {
        private readonly IMediator _mediator;
        /// <summary>
        /// Size of one time moment in megabytes, from the summed AoI areas taken as bytes.
        /// </summary>
        private double _timeMomentSizeMb;
        private int _selectedValue;

        public HighSpeedRecordRangeSelectorViewModel(IMediator mediator)
        {
            _mediator = mediator;

            // ReSharper disable ImplicitlyCapturedClosure
            SetRangeStartCommand = new DelegateCommand(() =>
            {
                // Clamped so start never passes end: with the current frame at 8 and end at 5,
                // start becomes 5.
                SelectedRangeStart = Math.Min(SelectedValue, SelectedRangeEnd);
            });
            SetRangeEndCommand = new DelegateCommand(() =>
            {
                // Clamped so end never falls below start: with the current frame at 1 and start at
                // 3, end becomes 3.
                SelectedRangeEnd = Math.Max(SelectedValue, SelectedRangeStart);
            });

            SeekToStartCommand = new DelegateCommand(() =>
            {
                SelectedValue = SelectedRangeStart;
            });
            SeekToEndCommand = new DelegateCommand(() =>
            {
                SelectedValue = SelectedRangeEnd;
            });
            SeekToNextCommand = new DelegateCommand(() =>
            {
                // Stepping stops at the range edges, not at MinValue or MaxValue.
                SelectedValue = Math.Min(SelectedValue + 1, SelectedRangeEnd);
            });
            SeekToPrevCommand = new DelegateCommand(() =>
            {
                SelectedValue = Math.Max(SelectedValue - 1, SelectedRangeStart);
            });

            // ReSharper restore ImplicitlyCapturedClosure
        }

        public event EventHandler<int> SelectedValueChanged;

        public int SelectedValue
        {
            get => _selectedValue;
            set
            {
                // The event fires only on a real change, so setting the same frame again does
                // nothing.
                if (_selectedValue == value) return;
                _selectedValue = value;
                SelectedValueChanged?.Invoke(this, value);
            }
        }
        /// <summary>
        /// -1 in MinValue and MaxValue means no recording is available.
        /// </summary>
        public int MinValue { get; private set; } = -1;
        public int MaxValue { get; private set; } = -1;

        public int SelectedRangeStart { get; set; } = -1;
        public int SelectedRangeEnd { get; set; } = -1;

        [DependsOn(nameof(SelectedRangeStart), nameof(SelectedRangeEnd), nameof(MinValue), nameof(MaxValue))]
        public IntegerRange SelectedRange => MinValue != -1 || MaxValue != -1
          ? new IntegerRange(SelectedRangeStart, SelectedRangeEnd + 1) : IntegerRange.Empty;

        [DependsOn(nameof(SelectedRange))]
        public double SelectedRangeSizeGb => SelectedRange.Length * _timeMomentSizeMb.Convert(MemoryUnit.Megabytes, MemoryUnit.Gigabytes);
        /// <summary>
        /// No lost-image count is reported here.
        /// </summary>
        public int? LostImageCount => null;

        public ICommand SeekToStartCommand { get; }
        public ICommand SeekToEndCommand { get; }
        public ICommand SeekToNextCommand { get; }
        public ICommand SeekToPrevCommand { get; }

        public ICommand SetRangeStartCommand { get; }
        public ICommand SetRangeEndCommand { get; }
        public bool IsActivated { get; set; }
        public string MethodId { get; set; }
        public bool Is3D { get; set; }

        [DependsOn(nameof(SelectedRange))]
        public bool IsEnabled => SelectedRange.Length > 0;

        #region IActivatableViewModel members implementation

        public async Task OnActivateAsync()
        {
            // Thrown before the try block, so a missing MethodId leaves the view model without any
            // subscriptions.
            if (MethodId == null) throw new InvalidOperationException(
                "Logic error - MethodId must be specified.");
            try
            {
                var cameraSetup = await _mediator.Send(new GetMethodCameraSetup(MethodId, Is3D));
                // The summed AoI area is treated as a byte count for one time moment.
                _timeMomentSizeMb = cameraSetup.AoIs.Sum(aoi => aoi.Area).Convert(MemoryUnit.Bytes, MemoryUnit.Megabytes);
                await ResetToRecordedImagesAsync();
            }
            finally
            {
                // Subscribing in finally keeps recorder events handled even if the setup query or
                // count query threw.
                EventNotifier.SubscribeUi<HighSpeedRecorderNotification>(OnRecorderNotification);
                EventNotifier.SubscribeUi<HighSpeedImageSourceChangedNotification>(OnImageSourceNotification);
            }
        }

        public Task OnDeactivateAsync()
        {
            EventNotifier.Unsubscribe<HighSpeedRecorderNotification>(OnRecorderNotification);
            EventNotifier.Unsubscribe<HighSpeedImageSourceChangedNotification>(OnImageSourceNotification);
            ResetToEmptyRange();
            return Task.CompletedTask;
        }

        #endregion

        #region Private methods

        private void OnRecorderNotification(HighSpeedRecorderNotification ntx)
        {
            OnRecorderNotificationAsync(ntx).WithLogger(Log);
        }
        private async Task OnRecorderNotificationAsync(HighSpeedRecorderNotification ntx)
        {
            if (ntx.IsRunning)
            {
                // While recording runs, no recorded range can be selected, so everything goes back
                // to -1.
                ResetToEmptyRange();
            }
            else
            {
                await ResetToRecordedImagesAsync();
            }
        }

        private void OnImageSourceNotification(HighSpeedImageSourceChangedNotification ntx)
        {
            ResetToRecordedImagesAsync().WithLogger(Log);
        }

        private async Task ResetToRecordedImagesAsync()
        {
            var recordedCount = await _mediator.Send(new GetHighSpeedRecordedImageCount()).ConfigureAwait(true);
            // No recorded images means the same empty state as during recording.
            if (recordedCount == 0)
            {
                ResetToEmptyRange();
                return;
            }

            MinValue = 0;
            // With 10 recorded images, the bounds become 0 and 9 and the whole range is selected;
            // SelectedValue is left unchanged.
            MaxValue = recordedCount - 1;
            SelectedRangeStart = MinValue;
            SelectedRangeEnd = MaxValue;
        }

        private void ResetToEmptyRange()
        {
            MinValue = -1;
            MaxValue = -1;
            SelectedRangeStart = -1;
            SelectedRangeEnd = -1;
            // Setting -1 raises SelectedValueChanged unless the frame was already -1.
            SelectedValue = -1;
        }

        #endregion

        #region Logging

        private static readonly ILogger Log = LogManager.GetLogger(typeof(HighSpeedRecordRangeSelectorViewModel));

        #endregion
    }
}
