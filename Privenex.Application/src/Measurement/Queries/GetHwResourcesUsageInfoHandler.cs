/*
 * Builds a snapshot of disk and camera load for the open real-time method: free space on the drive
 * that holds the method file, the camera data rate, a disk status bucket, the recorded data size
 * when a method computer is present, and the saving buffer and dropped image figures. Handle reads
 * its inputs synchronously from the app, the 2D or 3D method repository, the folder size cache and
 * the general settings, then wraps the filled DTO in a completed task. A real-time method and a
 * camera manager must already be open, or it throws InvalidOperationException.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Domain.Utilities;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.Measurement.Queries {
public class GetHwResourcesUsageInfoHandler : IQueueableRequestHandler<GetHwResourcesUsageInfo, HwResourcesUsageInfoDto> {
    private readonly IDomainApp _app;
    private readonly IAppFilePaths _appFilePaths;
    private readonly IRealtimeMethod2dRepository _realtimeMethod2dRepository;
    private readonly IRealtimeMethod3dRepository _realtimeMethod3dRepository;
    private readonly IFolderSizeCache _folderSizeCache;
    private readonly ISettingsRepository<GeneralSettings> _settingsRepository;

    public GetHwResourcesUsageInfoHandler(
        IDomainApp app,
        IAppFilePaths appFilePaths,
        IRealtimeMethod2dRepository realtimeMethod2dRepository,
        IRealtimeMethod3dRepository realtimeMethod3dRepository,
        IFolderSizeCache folderSizeCache,
        ISettingsRepository<GeneralSettings> settingsRepository
    ) {
        _app = app ?? throw new ArgumentNullException(nameof(app));
        _appFilePaths = appFilePaths ?? throw new ArgumentNullException(nameof(appFilePaths));
        _realtimeMethod2dRepository = realtimeMethod2dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
        _realtimeMethod3dRepository = realtimeMethod3dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
        _folderSizeCache = folderSizeCache ?? throw new ArgumentNullException(nameof(folderSizeCache));
        _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
    }

    /// <summary>
    /// The checks run in this order: no method, a method that is not a RealtimeMethod, then a
    /// missing camera manager, each with its own message. The pattern match binds the method as a
    /// RealtimeMethod for the rest of the call.
    /// </summary>
    public Task<HwResourcesUsageInfoDto> Handle(GetHwResourcesUsageInfo request, CancellationToken cancellationToken) {
        if (_app.Method == null) throw new InvalidOperationException("Method must be open.");
        if (_app.Method is not RealtimeMethod method) throw new InvalidOperationException("Provided method is not a real-time method.");
        if (_app.CameraManager == null) throw new InvalidOperationException("Camera manager must be available in a real-time method.");

        var dto = new HwResourcesUsageInfoDto();
        
        // Free space on drive
        var methodFilePath = method.Is3D ? _realtimeMethod3dRepository.GetEntityFilePath(method.Id) : _realtimeMethod2dRepository.GetEntityFilePath(method.Id);
        // Path.GetPathRoot gives the root of the method file path, which is compared with the Name
        // of each drive.
        var methodDrive = Path.GetPathRoot(methodFilePath);
        // Single throws InvalidOperationException unless exactly one drive name equals that root.
        var drive = Enumerable.Single(DriveInfo.GetDrives(), item => item.Name == methodDrive);
        // AvailableFreeSpace is the space in bytes that the current user can use, converted to Gb.
        dto.FreeSpaceGb = drive.AvailableFreeSpace.Convert(MemoryUnit.Byte, MemoryUnit.Gb);
        if (_app.MethodComputer == null && request.CountTemporaryDataAsAvailableSpace) {
            // During local measurement add the available space in temp folder only if measurement image data folder exists (we don't count them as available space while on remote comp when they wont get deleted)
            if (Directory.Exists(_appFilePaths.TempMeasurementImageDataFolder)) {
                // The folder size in Mb comes from the cache and is converted to Gb before it is
                // added, so the temporary images count as space that can be reclaimed.
                var tempFolderSizeMb = _folderSizeCache.GetFolderSizeMb(_appFilePaths.TempMeasurementImageDataFolder);
                dto.FreeSpaceGb += ((double)tempFolderSizeMb).Convert(MemoryUnit.Mb, MemoryUnit.Gb);
            }
        }

        // Data flow [Mb/s] = RecordingFPS (or measured) * sum of ROIs in bytes
        var recordingFps = _app.CameraManager.GetRecordingFps() ?? method.MeasurementConfig.RecordingFps ?? _app.CameraManager.GetMeasuredFps();
        // This is the pixel count over all areas of interest, taken below as one byte per pixel.
        // For example, AoIs of 1000x1000 and 500x400 give 1,200,000.
        var totalPixelsInRoi = _app.CameraManager.GetAoIs().Sum(aoi => aoi.Width * aoi.Height);
        // The rate is frames per second times the per-frame size in Mb, so 1,200,000 bytes at 100
        // fps gives 100 times that Mb figure per second.
        dto.DataFlowMbps = recordingFps * totalPixelsInRoi.Convert(MemoryUnit.Byte, MemoryUnit.Mb);
        
        // Status and remaining time
        var generalSettings = _settingsRepository.TryLoad() ?? new GeneralSettings();
        // The buckets are checked in order, so the Critical threshold must be below the Caution
        // threshold for Caution ever to be reached. Zero or less counts as Critical.
        dto.Status = dto.RemainingTime.TotalMinutes switch {
            <= 0d => DiskUsageStatus.Critical,
            var remainingMinutes when remainingMinutes <= generalSettings.RecordingSettings.CriticalMin => DiskUsageStatus.Critical,
            var remainingMinutes when remainingMinutes <= generalSettings.RecordingSettings.CautionMin => DiskUsageStatus.Caution,
            _ => DiskUsageStatus.Normal
        };

        // Recorded data size
        if (_app.MethodComputer != null)
            dto.CurrentRecordSizeGb = _app.CameraManager.RecordedImageCount * totalPixelsInRoi.Convert(MemoryUnit.Byte, MemoryUnit.Gb);
        
        // Saving buffer
        dto.SavingBufferPercentageLoad = _app.CameraManager.GetSavingBufferPercentageLoad();
        dto.DroppedImageCount = _app.CameraManager.DroppedImageCount;

        // The work is synchronous, so Task.FromResult returns a task that has already completed,
        // and the cancellation token is never checked.
        return Task.FromResult(dto);
    }
}
}
