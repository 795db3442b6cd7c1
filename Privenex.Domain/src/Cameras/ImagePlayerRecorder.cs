/*
 * Builds image player-recorder settings for a working directory in two ways. The offline factory
 * uses fixed values: no recording rate, no pre-trigger frames and the minimum buffer of five
 * frames. The realtime factory sizes the buffer from camera AoI memory, available physical memory
 * and the stored general settings. It derives the pre-trigger frames from the camera frame rate.
 * Both factories guess the image file mask from the directory and fall back to *.bmp.
 */
using System;
using System.Linq;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Domain.Utilities;
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using Utils.Common;
using Utils.Common.Extensions;

namespace Privenex.Domain.Cameras
{
    public abstract class ImagePlayerRecorderSettingsFactoryBase
    {
        protected int MinSavingBufferSize { get; } = 5;
        protected string DefaultRecordedImageFileMask { get; } = "*.bmp";

        protected ImagePlayerRecorderSettingsFactoryBase(IImageMaskDetector imageMaskDetector)
        {
            ImageMaskDetector = imageMaskDetector;
        }

        protected IImageMaskDetector ImageMaskDetector { get; }
    }

    class OfflineImagePlayerRecorderSettingsFactory : ImagePlayerRecorderSettingsFactoryBase, IOfflineImagePlayerRecorderSettingsFactory
    {
        public OfflineImagePlayerRecorderSettingsFactory(IImageMaskDetector imageMaskDetector)
            : base(imageMaskDetector)
        {
        }

        public IImagePlayerRecorderSettings Create(string workingDirectory)
        {
            double? recordingFps = null;
            int preTriggerBufferSize = 0;
            int bufferSize = MinSavingBufferSize;
            var imageMask = ImageMaskDetector.GuessImageMask(workingDirectory) ?? DefaultRecordedImageFileMask;
            return new ImagePlayerRecorderSettings(workingDirectory, recordingFps, preTriggerBufferSize, bufferSize, imageMask);
        }
    }

    class RealtimeImagePlayerRecorderSettingsFactory : ImagePlayerRecorderSettingsFactoryBase, IRealtimeImagePlayerRecorderSettingsFactory
    {
        private readonly ISettingsRepository<GeneralSettings> _settingsRepository;

        public RealtimeImagePlayerRecorderSettingsFactory(IImageMaskDetector imageMaskDetector, ISettingsRepository<GeneralSettings> settingsRepository)
            : base(imageMaskDetector)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public IImagePlayerRecorderSettings Create(
            string workingDirectory,
            ICameraGroupManager cameraManager,
            Methods.RealtimeMethod realtimeMethod)
        {
            if (workingDirectory == null) throw new ArgumentNullException(nameof(workingDirectory));
            double? recordingFps = realtimeMethod.MeasurementConfig.RecordingFps;
            int preTriggerBufferSize = 0;
            // Image size counts one byte per pixel, summed over all AoIs, so two 1000 x 1000 AoIs
            // take 2,000,000 bytes per frame.
            double oneImageMemoryMb = cameraManager.GetAoIs().Sum(aoi => aoi.Width * aoi.Height).Convert(MemoryUnit.Byte, MemoryUnit.MegaByte);
            // Only 80% of free physical memory is offered to the buffer.
            double availableMemoryMb = MemoryMonitor.GetAvailablePhysicalMemoryBytes().Convert(MemoryUnit.Byte, MemoryUnit.MegaByte) * 0.8d;
            var generalSettings = _settingsRepository.TryLoad() ?? new GeneralSettings();
            var bufferMemoryMb = Math.Min(generalSettings.RecordingSettings.MaxBufferMemoryMb, availableMemoryMb);
            // Adding 0.5 before the cast rounds to the nearest frame count. Example: 800 MB
            // available, 500 MB allowed by the settings and 2 MB per image give 250 frames. The
            // next line raises any result below five to five.
            int maxBufferFrameCount = (int)(bufferMemoryMb / oneImageMemoryMb + 0.5d);
            int bufferSize = Math.Max(MinSavingBufferSize, maxBufferFrameCount);
            if (recordingFps.HasValue && realtimeMethod.MeasurementConfig.IsTriggeredRecordingModeEnabled)
            {
                // Pre-trigger frames are fps times the configured delay, rounded, and capped at
                // one below the buffer size. For example, 100 fps and 1.5 s give 150, and a
                // 100-frame buffer would cap that at 99.
                preTriggerBufferSize = Math.Min((int)(cameraManager.GetFps() * generalSettings.RecordingSettings.PreTriggerRecordingDelaySeconds + 0.5d), bufferSize - 1);
            }
            var imageMask = ImageMaskDetector.GuessImageMask(workingDirectory) ?? DefaultRecordedImageFileMask;
            return new ImagePlayerRecorderSettings(workingDirectory, recordingFps, preTriggerBufferSize, bufferSize, imageMask);
        }
    }
}
