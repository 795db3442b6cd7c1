/*
 * Handles a request to adjust a stored ROD calibration. It refuses to run while a measurement or
 * high-speed recording is active, closes any open method, and then requires that no cameras remain
 * open. Inside a try block it prepares lights and cameras, creates a rod calibration service,
 * detects the calibration bar with the global settings, and checks validity and the error limit.
 * It then applies and saves the adjusted calibration. The finally block releases lights and
 * cameras and publishes a finished notification whose outcome comes from the detection result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Commands;
using Privenex.Application.Calibration.Commands;
using Privenex.Application.Cameras.Commands;
using Privenex.Application.Methods.Commands;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Notifications;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using GalriNor.Calibration.Common;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types;
using Utility.Messaging.Protocols.MercuryRt;

namespace Privenex.Application.Devices.Commands.MercuryRt;

public class AdjustRodCalibrationHandler : IApiCommandHandler<MercuryRtAdjustRodCalibration>
{
    private static readonly Utils.Logger.ILogger Log = Utils.Logger.LogManager.GetLogger(typeof(AdjustRodCalibrationHandler));

    private readonly IDomainApp _app;
    private readonly IRepository<Calibration2D> _calibrationRepository;
    private readonly ISettingsRepository<GlobalCalibrationSettings> _settingsRepository;
    private readonly ClosePostProcessMethodHandler _closePostProcessMethodHandler;
    private readonly CloseMethodHandler _closeRealtimeMethodHandler;
    private readonly PrepareLightAndCamerasForRodCalibrationHandler _prepareLightAndCamerasHandler;
    private readonly ReleaseLightAndCamerasAfterRodCalibrationHandler _releaseLightAndCamerasHandler;
    private readonly CreateRodSystemCalibrationServiceHandler _createCalibrationServiceHandler;
    private readonly SaveRodCalibrationHandler _saveRodCalibrationHandler;

    public AdjustRodCalibrationHandler(IDomainApp app,
        IRepository<Calibration2D> calibrationRepository,
        ISettingsRepository<GlobalCalibrationSettings> settingsRepository,
        ClosePostProcessMethodHandler closePostProcessMethodHandler,
        CloseMethodHandler closeRealtimeMethodHandler,
        PrepareLightAndCamerasForRodCalibrationHandler prepareLightAndCamerasHandler,
        ReleaseLightAndCamerasAfterRodCalibrationHandler releaseLightAndCamerasHandler,
        CreateRodSystemCalibrationServiceHandler createRodSystemCalibrationServiceHandler,
        SaveRodCalibrationHandler saveRodCalibrationHandler)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
        _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        _closePostProcessMethodHandler = closePostProcessMethodHandler ?? throw new ArgumentNullException(nameof(closePostProcessMethodHandler));
        _closeRealtimeMethodHandler = closeRealtimeMethodHandler ?? throw new ArgumentNullException(nameof(closeRealtimeMethodHandler));
        _prepareLightAndCamerasHandler = prepareLightAndCamerasHandler ?? throw new ArgumentNullException(nameof(prepareLightAndCamerasHandler));
        _releaseLightAndCamerasHandler = releaseLightAndCamerasHandler ?? throw new ArgumentNullException(nameof(releaseLightAndCamerasHandler));
        _createCalibrationServiceHandler = createRodSystemCalibrationServiceHandler ?? throw new ArgumentNullException(nameof(createRodSystemCalibrationServiceHandler));
        _saveRodCalibrationHandler = saveRodCalibrationHandler ?? throw new ArgumentNullException(nameof(saveRodCalibrationHandler));
    }


    public async Task Handle(MercuryRtAdjustRodCalibration request, CancellationToken ct)
    {
        // Runs before any state changes, so an unknown id fails without closing anything.
        if (!_calibrationRepository.Contains(request.CalibrationId))
        {
            throw new InvalidOperationException("Requested calibration ID does not exists.");
        }

        if (_app.MethodComputer != null)
        {
            throw new InvalidOperationException("Cannot start detection. A measurement is running.");
        }

        if (_app.HighSpeedRecorderGroup != null)
        {
            throw new InvalidOperationException("Application is in high-speed recording mode.");
        }

        // Runs before the camera check below; if cameras are still open after this, the request
        // fails.
        await CloseMethodIfOpen(ct);

        if (_app.CameraManager != null)
        {
            throw new InvalidOperationException("All previously open cameras must be closed before calibration adjustment.");
        }

        Log.Info($"ROD calibration adjustment is starting. Parameters: {request}");
        // Published before the try block, so each request that gets this far also receives a
        // finished notification from the finally block.
        EventNotifier.Publish(new CalibrationBarDetectionStartingNotification(request.CalibrationId));

        // Missing stored settings fall back to a default GlobalCalibrationSettings.
        var settings = (_settingsRepository.TryLoad() ?? new GlobalCalibrationSettings())
            .CalibrationBarDetectionSettings;

        var prepareCmd = new PrepareLightAndCamerasForRodCalibration(request.CalibrationId);
        var createCalibrationServiceRequest = new CreateRodSystemCalibrationService(request.CalibrationId);

        // Declared outside the try block so the finally block can read it; it stays null if
        // preparation or service creation throws, which is reported as NoBarDetected.
        CalibrationBarDetectionResultDto? result = null;
        try
        {
            await _prepareLightAndCamerasHandler.Handle(prepareCmd, ct).ConfigureAwait(false);
            var calibrationService = await _createCalibrationServiceHandler.Handle(createCalibrationServiceRequest, ct)
                .ConfigureAwait(false);

            CalibrationBarTypeDto calibrationBarType = request.IsRoundSampleType ? CalibrationBarTypeDto.Round : CalibrationBarTypeDto.Flat;
            var calibrationBar = new CalibrationBarDto(calibrationBarType, settings.LineSpacing, 
                settings.BarDiameterOrThickness, null);

            // The service is given the RMS limit and reports back through IsValid and
            // MaxErrorExceeded, checked in that order below.
            result = calibrationService.TryDetectAndComputeTransform(calibrationBar, settings.MaxRmsError);
            
            if (!result.IsValid)
            {
                // Thrown inside the try block, so the catch below logs it before it leaves the
                // method.
                throw new CalibrationFailedException("No calibration bar detected.");
            }
            Log.Info("ROD calibration bar detected with RMS errors: [" + string.Join(", ", result.WorldRmse) + "]");
            
            if (result.MaxErrorExceeded)
            {
                throw new CalibrationFailedException("Result detection has too large error.");
            }

            // Reached only with a valid result within the error limit, so only such a result is
            // applied and saved.
            var adjustedCalibration = calibrationService.ApplyAndGetCalibration();
            await _saveRodCalibrationHandler.Handle(new SaveRodCalibration(adjustedCalibration), ct).ConfigureAwait(false);
            Log.Info($"ROD calibration adjustment of [{request.CalibrationId}] finished successfully.");
        }
        catch (Exception ex)
        {
            Log.Error($"ROD calibration adjustment of [{request.CalibrationId}] failed.", ex);
            // An InvalidOperationException from any step above is rethrown as
            // CalibrationFailedException, carrying only its message; other exceptions are rethrown
            // unchanged.
            if (ex is InvalidOperationException)
            {
                throw new CalibrationFailedException(ex.Message);
            }

            // log and throw further
            throw;
        }
        finally
        {
            // Runs on success and on failure, so the lights and cameras set up above are handed
            // back either way.
            await _releaseLightAndCamerasHandler
                .Handle(new ReleaseLightAndCamerasAfterRodCalibration(), ct)
                .ConfigureAwait(false)
                ;
            // Null or invalid result gives NoBarDetected, valid but over the limit gives
            // MaxErrorExceeded, and anything else gives Success. A failure after a valid,
            // within-limit detection, such as during saving, still reports Success.
            var notificationResult = CalibrationBarDetectionResult.Success;
            if (result == null || !result.IsValid)
            {
                notificationResult = CalibrationBarDetectionResult.NoBarDetected;
            }
            else if (result.MaxErrorExceeded)
            {
                notificationResult = CalibrationBarDetectionResult.MaxErrorExceeded;
            }
            EventNotifier.Publish(new CalibrationBarDetectionFinishedNotification(request.CalibrationId, 
                notificationResult));
        }
    }

    private async Task CloseMethodIfOpen(CancellationToken ct)
    {
        if (_app.Method != null)
        {
            // An OfflineMethod is closed through the post-process handler; any other method type
            // goes to the realtime close handler.
            if (_app.Method is OfflineMethod)
            {
                await _closePostProcessMethodHandler.Handle(new ClosePostProcessMethodCommand(_app.Method.Id), ct).ConfigureAwait(false);
            }
            else
            {
                await _closeRealtimeMethodHandler.Handle(new CloseMethodCommand(_app.Method.Id), ct).ConfigureAwait(false);
            }
        }
    }
}
