using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Notifications;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using PropertyChanged;
using System;
using System.Linq;
using System.Threading.Tasks;
using Utils.Logger;

namespace MideNia.Common.Options
{
    /// <summary>
    /// Options for scale validation acquisition warnings.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ScaleValidationOptions : IActivatableViewModel
    {
        /// <summary>
        /// Acquisitions whose estimated duration exceeds this many milliseconds raise the warning;
        /// the comparison is strict, so exactly 5000 ms does not warn.
        /// </summary>
        private const int LongAcquisitionTimeThresholdMs = 5000;

        private static readonly ILogger Log = LogManager.GetLogger(typeof(ScaleValidationOptions));

        private readonly IMediator _mediator;
        private readonly bool _isRuntimeContext;
        private int _imageCount;

        /// <summary>
        /// Initializes a new instance of the ScaleValidationOptions class.
        /// </summary>
        /// <param name="mediator">The mediator used to query camera feature values.</param>
        /// <param name="isRuntimeContext">True for the live application setup; false when the options are embedded in persisted reports.</param>
        public ScaleValidationOptions(IMediator mediator, bool isRuntimeContext = true)
        {
            _mediator = mediator;
            _isRuntimeContext = isRuntimeContext;
        }

        /// <summary>
        /// Gets or sets whether the validation is activated.
        /// </summary>
        public bool IsActivated { get; set; }

        /// <summary>
        /// Gets or sets the certified length between the scale reference points.
        /// </summary>
        public double CertifiedLength { get; set; }

        /// <summary>
        /// Gets or sets the number of images acquired for validation.
        /// </summary>
        public int ImageCount
        {
            get => _imageCount;
            set
            {
                // Skipping equal values avoids a camera query for an unchanged count, including
                // the one raised by UpdateFromDto.
                if (_imageCount == value)
                {
                    return;
                }

                _imageCount = value;

                // Report instances have no live camera, so the capability query only runs in the
                // runtime context.
                if (_isRuntimeContext)
                {
                    // Fire-and-forget: the setter cannot await, and failures are only logged, so
                    // the warning may update after the value changes.
                    UpdateAcquisitionCapabilityAsync().WithLogger(Log);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the configured acquisition is expected to take too long.
        /// </summary>
        public bool IsAcquisitionTimeTooLong { get; private set; }

        /// <summary>
        /// Gets the tooltip shown for an acquisition time warning.
        /// </summary>
        public string AcquisitionTimeTooltip { get; private set; } = string.Empty;

        /// <summary>
        /// Updates the acquisition warning when the view model is activated.
        /// </summary>
        public async Task OnActivateAsync()
        {
            if (!_isRuntimeContext)
            {
                // Persisted reports never show the warning, whatever count they hold.
                IsAcquisitionTimeTooLong = false;
                return;
            }

            // The state is computed once before subscribing, so the first notification only has to
            // refresh it.
            await UpdateAcquisitionCapabilityAsync().ConfigureAwait(true);
            EventNotifier.SubscribeUi<CameraOrImageSetupChanged>(OnCameraOrImageSetupChanged);
        }

        /// <summary>
        /// Releases event subscriptions when the view model is deactivated.
        /// </summary>
        public Task OnDeactivateAsync()
        {
            if (_isRuntimeContext)
            {
                // Mirrors the subscription in OnActivateAsync, which only happens in the runtime
                // context.
                EventNotifier.Unsubscribe<CameraOrImageSetupChanged>(OnCameraOrImageSetupChanged);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates a DTO representation of the scale validation options.
        /// </summary>
        public ScaleValidationOptionsDto CreateDto()
        {
            return new ScaleValidationOptionsDto
            {
                CertifiedLength = CertifiedLength,
                ImageCount = ImageCount
            };
        }

        /// <summary>
        /// Updates the scale validation options from a DTO.
        /// </summary>
        public void UpdateFromDto(ScaleValidationOptionsDto dto)
        {
            CertifiedLength = dto.CertifiedLength;
            ImageCount = dto.ImageCount;
        }

        private async Task UpdateAcquisitionCapabilityAsync()
        {
            var fps = await _mediator.Send(new GetCameraFps());
            var shutters = await _mediator.Send(new GetCameraShutter());
            // Max throws when the camera reports no shutter values; the caller's WithLogger is
            // what sees that failure.
            var maxShutterMs = shutters.Select(static s => s.Value).Max();
            // If fps.Value is an integer type, ImageCount / fps.Value truncates before the
            // multiply; for example 10 images at 3 fps give 3000 ms rather than about 3333 ms.
            var cycleMs = ImageCount / fps.Value * 1000d;
            // Each image needs at least the longest configured shutter, so 10 images with a 600 ms
            // shutter need 6000 ms.
            var requiredShuttersMs = ImageCount * maxShutterMs;
            // The slower of frame rate and exposure sets the duration; with the numbers above,
            // max(3000, 6000) = 6000 ms, which is over the threshold.
            var durationMs = Math.Max(cycleMs, requiredShuttersMs);
            var displayedDurationSeconds = durationMs / 1000d;

            AcquisitionTimeTooltip = string.Format(
                Strings.AcquisitionTimeTooLongWarning,
                displayedDurationSeconds.ToString("0.0"));
            IsAcquisitionTimeTooLong = durationMs > LongAcquisitionTimeThresholdMs;
        }

        private void OnCameraOrImageSetupChanged(CameraOrImageSetupChanged ntx)
        {
            // Setup changes are ignored while validation is off, so the warning can stay stale
            // until ImageCount changes or the view is activated again.
            if (!IsActivated)
            {
                return;
            }

            UpdateAcquisitionCapabilityAsync().WithLogger(Log);
        }
    }
}
