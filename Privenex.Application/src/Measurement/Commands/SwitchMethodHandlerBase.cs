/*
 * Switches the open method to the one named by an API method name, for remote callers. It refuses
 * while a measurement, buffered recording or dynamic recording is active. It returns early if the
 * requested method and options are already open. Otherwise it closes the current method with the
 * handler for its kind, realtime or post-process, and opens the requested one through
 * OpenMethodHandler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Methods.Commands;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Infrastructure;
using Utils.Common.Extensions;

namespace Privenex.Application.Measurement.Commands;

public class SwitchMethodHandlerBase
{
    private readonly IDomainApp _app;
    private readonly MethodRepositoryHelper _methodRepositoryHelper;
    private readonly OpenMethodHandler _openMethodHandler;
    private readonly CloseMethodHandler _closeRealtimeMethodHandler;
    private readonly ClosePostProcessMethodHandler _closePostProcessMethodHandler;

    protected SwitchMethodHandlerBase(
        IDomainApp app,
        MethodRepositoryHelper methodRepositoryHelper,
        OpenMethodHandler openMethodHandler,
        CloseMethodHandler closeMethodHandler,
        ClosePostProcessMethodHandler closePostProcessMethodHandler)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
        _methodRepositoryHelper = methodRepositoryHelper ?? throw new ArgumentNullException(nameof(methodRepositoryHelper));

        _openMethodHandler = openMethodHandler ?? throw new ArgumentNullException(nameof(openMethodHandler));
        _closeRealtimeMethodHandler = closeMethodHandler ?? throw new ArgumentNullException(nameof(closeMethodHandler));
        _closePostProcessMethodHandler = closePostProcessMethodHandler ?? throw new ArgumentNullException(nameof(closePostProcessMethodHandler));
    }

    protected async Task Handle(string apiMethodName, decimal? loadingAxisDistance, PlaneOffsetTypeDto? preferredPlaneOffsetTypeDto, CancellationToken ct)
    {
        if (_app.MethodComputer != null)
        {
            throw new InvalidOperationException("Measurement cannot be running.");
        }

        if (_app.CameraManager?.IsRecording == true)
        {
            throw new InvalidOperationException("Recording of buffered images is still running.");
        }

        if (_app.DynamicRecorderGroup != null)
        {
            throw new InvalidOperationException("Application is in dynamic recording mode.");
        }

        // The API name is resolved into a 2D/3D flag and a method id; both must match for the open
        // method to count as the same one.
        bool is3dMethod = _methodRepositoryHelper.Is3dMethod(apiMethodName);
        string methodId = _methodRepositoryHelper.GetMethodIdFromApiMethodName(apiMethodName);
        if (_app.Method != null)
        {
            if (_app.Method is RealtimeMethod realtimeMethod)
            {
                if (IsRequestedMethodOpen(realtimeMethod, methodId, is3dMethod, loadingAxisDistance, preferredPlaneOffsetTypeDto))
                {
                    // Nothing is reopened, but a loaded notification is still published; the false
                    // argument separates this case from a real load.
                    EventNotifier.Publish(new MethodLoadedNotification(false));
                    return;
                }

                // Realtime and post-process methods are closed by different handlers, chosen by
                // the runtime type of the open method.
                await _closeRealtimeMethodHandler
                    .Handle(new CloseMethodCommand(_app.Method.Id), ct)
                    .ConfigureAwait(false);
            }
            else
            {
                await _closePostProcessMethodHandler
                    .Handle(new ClosePostProcessMethodCommand(_app.Method.Id), ct)
                    .ConfigureAwait(false);
            }
        }

        // By this point the previous method has already been closed, so if opening fails no method
        // stays open. The failure is published with the API name and then rethrown.
        try
        {
            await _openMethodHandler
                .Handle(new OpenMethodRemotely(methodId, is3dMethod, loadingAxisDistance, preferredPlaneOffsetTypeDto), ct)
                .ConfigureAwait(false);
        }
        catch (Exception)
        {
            EventNotifier.Publish(new MethodFailedToOpenRemotelyNotification(apiMethodName, is3dMethod));
            throw;
        }
    }

    /// <summary>
    /// A null option means any value is accepted. Example: the open method has id M, is 3D and its
    /// distance is 100. A request for M in 3D with a null distance returns true. The same request
    /// with distance 120 returns false, so M is closed and reopened.
    /// </summary>
    private static bool IsRequestedMethodOpen(
        RealtimeMethod method,
        string methodId,
        bool is3d,
        decimal? loadingAxisDistance,
        PlaneOffsetTypeDto? preferredPlaneOffsetTypeDto)
    {
        bool isOpened = method.Id == methodId && method.Is3D == is3d;

        bool differentLoadAxisDistance = false;
        if (loadingAxisDistance.HasValue)
        {
            differentLoadAxisDistance = method.MethodConfig.DistanceToMeasuringPlane != loadingAxisDistance;
        }

        bool differentPlaneOffsetType = false;
        if (preferredPlaneOffsetTypeDto.HasValue)
        {
            // The DTO enum is converted to the domain PlaneOffsetType before comparing.
            differentPlaneOffsetType = method.MethodConfig.PlaneOffsetType !=
                preferredPlaneOffsetTypeDto.Value.ConvertTo<PlaneOffsetType>();
        }

        return isOpened && !differentLoadAxisDistance && !differentPlaneOffsetType;
    }
}
