/*
 * Derives image player/recorder settings for a working directory from the active method, the
 * cameras' areas of interest, free physical memory and the general recording settings. The saving
 * buffer holds as many frames as fit in the smaller of the configured memory cap and 80% of
 * available memory, never fewer than five. A pre-trigger buffer is sized only for a realtime
 * method with a recording rate and triggered recording enabled. The file mask is guessed from the
 * directory's contents, falling back to bitmaps.
 */
using System;
using System.Linq;

using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Domain.Utilities;
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using GalriNor.Types;

using Utils.Common;

namespace Privenex.Domain.Cameras;

internal class ImagePlayerRecorderSettingsFactory : IImagePlayerRecorderSettingsFactory
{
	private const int MinSavingBufferSize = 5;
	private const string DefaultRecordedImageFileMask = "*.bmp";

	private readonly IDomainApp _app;
	private readonly IImageMaskDetector _imageMaskDetector;
    private readonly ISettingsRepository<GeneralSettings> _settingsRepository;


    public ImagePlayerRecorderSettingsFactory(IDomainApp app, IImageMaskDetector imageMaskDetector, ISettingsRepository<GeneralSettings> settingsRepository)
	{
		_app = app ?? throw new ArgumentNullException(nameof(app));
		_imageMaskDetector = imageMaskDetector ?? throw new ArgumentNullException(nameof(imageMaskDetector));
        _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
    }


    public IImagePlayerRecorderSettings Create(string workingDirectory)
	{
		if (workingDirectory == null)
		{
			throw new ArgumentNullException(nameof(workingDirectory));
		}

		var realtimeMethod = _app.Method as RealtimeMethod;

		double? requestedPlaybackFps = realtimeMethod?.MeasurementConfig.RecordingFps;
		int preBufferSize = 0;
		int savingBufferSize = MinSavingBufferSize;
		// Without a camera manager the saving buffer stays at five frames and there is no
		// pre-buffer.
		if (_app.CameraManager != null)
		{
			// Megabytes per frame set, one byte per pixel over all areas; e.g. two 1024×1024 areas
			// give 2.0.
			double singleImage1MegaBytes = _app.CameraManager.GetAoIs().Sum(aoi => aoi.Width * aoi.Height) / 1048576.0;
			double availablePhysicalMegaBytes = MemoryMonitor.GetAvailPhysicalMemoryMb() * 0.8;

			var generalSettings = _settingsRepository.TryLoad() ?? new GeneralSettings();
			// Rounded to the nearest frame count; e.g. cap 2000 MB, 1600 MB usable, 2.0 MB frames
			// gives 800.
			int allowedSavingBufferSize = (int)(Math.Min(generalSettings.RecordingSettings.MaxBufferMemoryMb, availablePhysicalMegaBytes) / singleImage1MegaBytes + 0.5);
            savingBufferSize = Math.Max(MinSavingBufferSize, allowedSavingBufferSize);

            if (realtimeMethod != null && requestedPlaybackFps != null && realtimeMethod.MeasurementConfig.IsTriggeredRecordingModeEnabled)
			{
				int preTriggerRecordingMaxDelay = (int)(_app.CameraManager.GetFps() * generalSettings.RecordingSettings.PreTriggerRecordingDelaySeconds + 0.5);
				// Covers the configured delay at camera rate but stays at least one frame below
				// the saving buffer; e.g. 30 fps × 2 s gives 60.
				preBufferSize = Math.Min(preTriggerRecordingMaxDelay, savingBufferSize - 1);
			}
		}

		string mask = _imageMaskDetector.GuessImageMask(workingDirectory) ?? DefaultRecordedImageFileMask;

		return new ImagePlayerRecorderSettings(
			recordedSourceDirPath: workingDirectory,
			playbackTargetFps: requestedPlaybackFps,
			preBufferSize: preBufferSize,
			savingBufferSize: savingBufferSize,
			recordedImageFileMask: mask);
	}
}
