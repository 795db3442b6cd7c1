/*
 * Checks a stored 2D calibration by detecting calibration bars and returns how many distinct bars
 * were found. Before any hardware is touched, it rejects the request if the calibration ID is not
 * in the repository, a measurement is running, or dynamic recording is active. It then closes any
 * open method and rejects the request if cameras are still open. After publishing a starting
 * notification, it prepares light and cameras, builds a detection service for the calibration and
 * runs detection with bar parameters taken from the request. Once detection has begun, the finally
 * block always releases light and cameras and publishes a finished notification whose result
 * depends on whether detection returned bars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Queries;
using Privenex.Application.Calibration.Commands;
using Privenex.Application.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Notifications;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using Utility.Messaging.Protocols.MercuryRt;
using Privenex.Application.Methods.Commands;
using Privenex.Domain.Calibrations;
using GalriNor.Calibration.Common;
using IOLogger = Utils.Logger.ILogger;

namespace Privenex.Application.Devices.Commands.MercuryRt;

/// <summary>
/// The injected handlers are chained in a fixed order: close method, prepare light and cameras,
/// create the detection service, then release light and cameras.
/// </summary>
public class CheckCalibrationHandler(
    IDomainApp app,
    IRepository<Calibration2D> calibrationRepository,
    ClosePostProcessMethodHandler closePostProcessMethodHandler,
    CloseMethodHandler closeRealtimeMethodHandler,
    PrepareLightAndCamerasForDetection2DHandler prepareLightAndCamerasHandler,
    ReleaseLightAndCamerasAfterDetectionHandler releaseLightAndCamerasHandler,
    CreateCalibrationBarDetectionServiceHandler createCalibrationServiceHandler)
    : IApiQueryHandler<MercuryRtCheckCalibration, MercuryRtCheckCalibrationResult>
{
    static readonly IOLogger Log = Utils.Logger.LogManager.GetLogger(typeof(CheckCalibrationHandler));

    public async Task<MercuryRtCheckCalibrationResult> Handle(MercuryRtCheckCalibration request, CancellationToken ct)
    {
        if (!calibrationRepository.Contains(request.CalibrationId))
        {
            throw new InvalidOperationException("Requested calibration ID does not exists.");
        }

        // A non-null MethodComputer is treated as a running measurement, and detection is refused
        // while it exists.
        if (app.MethodComputer is not null)
        {
            throw new InvalidOperationException("Cannot start detection. A measurement is running.");
        }

        if (app.DynamicRecorderGroup is not null)
        {
            throw new InvalidOperationException("Application is in dynamic recording mode.");
        }

        // Close method if it is open
        await CloseMethodIfOpen(ct).ConfigureAwait(false);

        // This check runs after CloseMethodIfOpen, so it sees the application state after any open
        // method has been closed.
        if (app.CameraManager is not null)
        {
            throw new InvalidOperationException("All previously open cameras must be closed before check calibration.");
        }

        Log.Info($"Check Calibration is starting. Parameters: {request}");

        // Every path past this point enters the try block, so this starting notification is always
        // paired with the finished notification published in the finally block.
        EventNotifier.Publish(new CalibrationBarDetectionStartingNotification(request.CalibrationId));

        var prepareLightAndCamerasRequest = new PrepareLightAndCamerasForDetection2D(request.CalibrationId);
        var createCalibrationServiceRequest = new CreateCalibrationBarDetectionService(request.CalibrationId);

        // Declared outside the try so the finally block can read it; it stays null if preparation,
        // service creation or detection fails.
        IReadOnlyList<DetectedCalibrationBarDto> detectedBars = null;
        try
        {
            await prepareLightAndCamerasHandler.Handle(prepareLightAndCamerasRequest, ct).ConfigureAwait(false);

            var calibrationService = await createCalibrationServiceHandler.Handle(createCalibrationServiceRequest, ct)
                .ConfigureAwait(false);

            // The request's flag selects between the two bar shapes; the diameter-or-thickness
            // value is passed for either shape.
            var barType = request.IsRoundSampleType ? CalibrationBarTypeDto.Round : CalibrationBarTypeDto.Flat;
            var calibrationBarInfo = new CalibrationBarDto(barType, request.LineSpacing, request.SampleDiameterOrThickness, request.MinGradient);

            // A null result from TryDetect means nothing was detected and is turned into a
            // CalibrationFailedException, which the catch block rethrows unchanged.
            detectedBars = calibrationService.TryDetect(calibrationBarInfo);
            if (detectedBars == null)
            {
                throw new CalibrationFailedException("No calibration bar detected.");
            }

            // Ordinal indices are pooled from all detected bars and duplicates are dropped, so
            // bars reporting {1, 2} and {2, 3} give a count of 3.
            var detectedBarCount = detectedBars.SelectMany(bar => bar.OrdinalIndices).Distinct().Count();

            Log.Info($"Check calibration of [{request.CalibrationId}] finished successfully.");

            return new MercuryRtCheckCalibrationResult(detectedBarCount);
        }
        catch (Exception ex)
        {
            Log.Error($"Check calibration of [{request.CalibrationId}] failed.", ex);

            // An InvalidOperationException from any step is rethrown as a
            // CalibrationFailedException with the same message; other exceptions pass through with
            // their stack trace intact.
            if (ex is InvalidOperationException)
            {
                throw new CalibrationFailedException(ex.Message);
            }

            throw;
        }
        finally
        {
            // Runs on success and on failure, so light and cameras are released even when
            // preparation or detection throws.
            await releaseLightAndCamerasHandler
                .Handle(new ReleaseLightAndCamerasAfterDetection(), ct)
                .ConfigureAwait(false);

            // Success depends only on a non-null result, so an empty list still reports Success.
            var result = detectedBars != null
                ? CalibrationBarDetectionResult.Success
                : CalibrationBarDetectionResult.NoBarDetected;

            EventNotifier.Publish(new CalibrationBarDetectionFinishedNotification(request.CalibrationId, result));
        }
    }

    /// <summary>
    /// Does nothing when no method is open; an OfflineMethod goes to the post-process close handler
    /// and any other method type goes to the realtime close handler.
    /// </summary>
    private async Task CloseMethodIfOpen(CancellationToken ct)
    {
        if (app.Method is not null)
        {
            if (app.Method is OfflineMethod)
            {
                await closePostProcessMethodHandler
                    .Handle(new ClosePostProcessMethodCommand(app.Method.Id), ct)
                    .ConfigureAwait(false);
            }
            else
            {
                await closeRealtimeMethodHandler
                    .Handle(new CloseMethodCommand(app.Method.Id), ct)
                    .ConfigureAwait(false);
            }
        }
    }
}
