/*
 * Switches an open 3D method to the requested correspondence finding mode, but keeps the change
 * only if the probe positions can still be refreshed under it. The new mode is written into the
 * method's 3D configuration first. The probe-refresh helper from
 * ChangeDistanceToMeasuringPlaneHandlerBase then checks it, and on failure the previous mode is
 * restored and false is returned. On success, mode-dependent data is cleared or recomputed and a
 * calibration-changed notification is published before true is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Infrastructure;
using Utility.QueueableRequest;
using Utils.Common.Extensions;
using Utils.Logger;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles <see cref="ChangeCorrespondenceFindingMode"/>. No response is returned.
    /// Internally, sends <see cref="CalibrationParametersChanged"/> notification.
    /// </summary>
    public class ChangeCorrespondenceFindingModeHandler : IQueueableRequestHandler<ChangeCorrespondenceFindingMode, bool>
    {
        /// <summary>
        /// Source of the method named in the request; the method's configuration is changed in
        /// place.
        /// </summary>
        private readonly IDomainApp _app;
        /// <summary>
        /// Only passed on to the probe-refresh helper when the new mode is checked.
        /// </summary>
        private readonly IDisplayCoordinatesMapperFactory _displayCoordinatesMapperFactory;
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ChangeCorrespondenceFindingModeHandler));

        public ChangeCorrespondenceFindingModeHandler(IDomainApp app, IDisplayCoordinatesMapperFactory displayCoordinatesMapperFactory)
        {
            _app = app;
            _displayCoordinatesMapperFactory = displayCoordinatesMapperFactory;
        }

        public Task<bool> Handle(ChangeCorrespondenceFindingMode request, CancellationToken cancellationToken)
        {
            // A method that is not open is a caller error and throws, so a false result is left to
            // mean that the probes do not fit the new mode.
            if (!request.TryGetMethodIdentity(_app, out var method))
            {
                throw new ArgumentException("Requested method is not open.");
            }

            // The cast gates the whole command, because only a 3D configuration carries a
            // correspondence finding mode.
            var methodConfig3D = method.MethodConfig as MethodConfig3D;
            if (methodConfig3D == null)
            {
                throw new NotSupportedException("Only 3D methods supports changing of correspondence finding mode.");
            }

            // The old mode is kept for rollback, and the new mode is set before the check so that
            // the check sees it.
            var originalMode = methodConfig3D.CorrespondenceFindingMode;
            methodConfig3D.CorrespondenceFindingMode = request.FindingMode.ConvertTo<CorrespondenceFindingMode>();
            var isProbePositionUpdated = false;
            // A false result means at least one probe would map outside the image under the new
            // mode, as the log message states.
            if (!ChangeDistanceToMeasuringPlaneHandlerBase.RefreshProbePositionsIfNecessary(
                method, _displayCoordinatesMapperFactory, false, ref isProbePositionUpdated))
            {
                // The rollback leaves the configuration as it was, and no notification is sent on
                // this path.
                methodConfig3D.CorrespondenceFindingMode = originalMode;
                Log.Info($"Correspondence finding mode cannot be changed to {request.FindingMode}, " +
                         $"because at least one probe maps outside of image.");
                return Task.FromResult(false);
            }

            // Any mode other than Regular discards the stored stereo estimate, so switching back
            // to Regular does not restore it.
            if (request.FindingMode != CorrespondenceFindingModeDto.Regular)
            {
                methodConfig3D.StereoEstimateData = null;
            }

            // Re-applies the current distance with the current offset type so that Planar mode
            // recomputes the plane-dependent values without changing the distance itself.
            if (request.FindingMode == CorrespondenceFindingModeDto.Planar)
            {
                methodConfig3D.ChangeDistanceToMeasuringPlane(methodConfig3D.DistanceToMeasuringPlane,
                    methodConfig3D.PlaneOffsetType);
            }

            Log.Info($"Correspondence finding mode has been changed to {request.FindingMode}.");
            // Published only on success; the mode was chosen, not reset, and no probe was reset.
            EventNotifier.Publish(new CalibrationParametersChanged(request.MethodId,
                correspondenceFindingModeReset: false, probesReset: false));
            return Task.FromResult(true);
        }
    }
}
