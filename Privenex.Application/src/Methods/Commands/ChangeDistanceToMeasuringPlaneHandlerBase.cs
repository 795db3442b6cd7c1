/*
 * Changes a method's distance to the measuring plane and then checks that its probes can still be
 * used. Handle picks the target in a fixed order: first the method that is currently open, then an
 * offline record, then a stored realtime method, using the 2D or 3D repositories according to the
 * request. Each path applies the change through ChangeDistanceToMeasuringPlane and then checks
 * probe positions through RefreshProbePositionsIfNecessary or RefreshProbePosition3DIfNecessary.
 * If the check fails, the open method is rolled back and a loaded method is not saved. On success
 * Handle logs and publishes CalibrationParametersChanged; derived handlers call Handle and decide
 * whether probes may be reset.
 */
using System;
using Privenex.Application.Common.Requests;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Methods.Values;
using Privenex.Infrastructure;
using GalriNor.Types.Calibration.Stereo3D;
using Utils.Logger;
using Utils.Common.Extensions;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Derived handlers supply the repositories and the mapper factory and call the protected
    /// Handle; all per-request state is held in Handle's locals.
    /// </summary>
    public abstract class ChangeDistanceToMeasuringPlaneHandlerBase
    {
        private readonly IRealtimeMethod2dRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethod3dRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethod2dRepository _offlineMethod2dRepository;
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;
        private readonly IDisplayCoordinatesMapperFactory _displayCoordinatesMapperFactory;

        protected ChangeDistanceToMeasuringPlaneHandlerBase(IDomainApp app,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IDisplayCoordinatesMapperFactory displayCoordinatesMapperFactory)
        {
            App = app ?? throw new ArgumentNullException(nameof(app));
            _realtimeMethod2dRepository = realtimeMethod2dRepository ??
                                          throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
            _realtimeMethod3dRepository = realtimeMethod3dRepository ??
                                          throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
            _offlineMethod2dRepository =
                offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository =
                offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
            _displayCoordinatesMapperFactory = displayCoordinatesMapperFactory ??
                                               throw new ArgumentNullException(
                                                   nameof(displayCoordinatesMapperFactory));
        }

        protected IDomainApp App { get; }

        /// <summary>
        /// Returns true when the change was applied, and saved for stored methods, and false when a
        /// probe would map outside the image. canResetProbes only matters for the open method,
        /// because stored methods go straight to the 3D check and probesReset stays false for them.
        /// </summary>
        protected bool Handle(ChangeDistanceToMeasuringPlane request, bool canResetProbes)
        {
            if (ReferenceEquals(request, null)) throw new ArgumentNullException("request");

            // Refuses to run while App.MethodComputer is set, which the message reports as a
            // running measurement.
            if (App.MethodComputer != null)
            {
                throw new InvalidOperationException("Measurement is running.");
            }

            bool calibrationChanged;
            // Only the open-method path can set this, through the ref argument of
            // RefreshProbePositionsIfNecessary.
            bool probesReset = false;
            bool lastOperationSuccessful;

            IRealtimeMethodRepository realtimeMethodRepository =
                request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            IOfflineMethodRepository offlineMethodRepository =
                request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;

            // Changing distance to measuring plane for a method that is currently open has lower priority and
            // has its UI, so it needs special handling.
            if (App.Method != null && request.TryGetMethodIdentity(App, out Method method))
            {
                // Captures the distance, the offset type and, for 3D only, the correspondence mode
                // before anything changes, so that a failed probe check can put them back.
                decimal originalValue = method.MethodConfig.DistanceToMeasuringPlane;
                var originalOffsetType = method.MethodConfig.PlaneOffsetType.ConvertTo<PlaneOffsetTypeDto>();
                var originalMode = (method.MethodConfig as MethodConfig3D)?.CorrespondenceFindingMode;
                calibrationChanged = ChangeDistanceToMeasuringPlane(method, request.DistanceToMeasuringPlane,
                    request.PlaneOffsetType);
                lastOperationSuccessful =
                    RefreshProbePositionsIfNecessary(method, _displayCoordinatesMapperFactory, canResetProbes,
                        ref probesReset);

                // Rollback reapplies the original distance and offset type and then restores the
                // original mode, which undoes any mode switch made by either call. Example: a
                // Cylindrical method given a non-RoundSpecimenDiameter type switches to Planar. On
                // rollback the second call sees Planar and returns false, and the mode is set back
                // to Cylindrical.
                if (!lastOperationSuccessful)
                {
                    calibrationChanged = ChangeDistanceToMeasuringPlane(method, originalValue, originalOffsetType);
                    if (originalMode.HasValue)
                    {
                        ((MethodConfig3D)method.MethodConfig).CorrespondenceFindingMode = originalMode.Value;
                    }
                }
            }
            else if (request.RecordName != null && offlineMethodRepository.Contains(request.MethodId))
            {
                // Record repository needs to have methodId loaded so initialize it and load the record.
                var recordRepo = offlineMethodRepository.CreateRecordRepository(request.MethodId);
                // Unlike the open-method path this path has no rollback; a failed check only means
                // Save is skipped.
                var offlineMethod = recordRepo.Load(request.RecordName);

                calibrationChanged =
                    ChangeDistanceToMeasuringPlane(offlineMethod, request.DistanceToMeasuringPlane,
                        request.PlaneOffsetType);
                lastOperationSuccessful = RefreshProbePosition3DIfNecessary(offlineMethod, _displayCoordinatesMapperFactory);

                if (lastOperationSuccessful)
                {
                    recordRepo.Save(offlineMethod);
                }
            }
            else if (realtimeMethodRepository.Contains(request.MethodId))
            {
                // Follows the same load, change, check and save sequence as the offline record,
                // keyed only by MethodId.
                var realtimeMethod = realtimeMethodRepository.Load(request.MethodId);

                calibrationChanged =
                    ChangeDistanceToMeasuringPlane(realtimeMethod, request.DistanceToMeasuringPlane,
                        request.PlaneOffsetType);
                lastOperationSuccessful = RefreshProbePosition3DIfNecessary(realtimeMethod, _displayCoordinatesMapperFactory);

                if (lastOperationSuccessful)
                {
                    realtimeMethodRepository.Save(realtimeMethod);
                }
            }
            else
            {
                // Reached when the request names neither the open method, nor an existing offline
                // method together with a record name, nor a stored realtime method of the
                // requested dimension.
                throw new InvalidOperationException("No applicable method found.");
            }

            if (lastOperationSuccessful)
            {
                Log.Info(
                    $"Distance '{request.DistanceToMeasuringPlane}' to measuring plane of method '{request.MethodId}' has been changed.");
                // calibrationChanged tells listeners that the correspondence mode was switched,
                // and probesReset tells them that probe positions were moved.
                EventNotifier.Publish(
                    new CalibrationParametersChanged(request.MethodId, calibrationChanged, probesReset));
            }
            else
            {
                Log.Info(
                    $"Distance '{request.DistanceToMeasuringPlane}' to measuring plane of method '{request.MethodId}' cannot be changed, " +
                    $"because at least one probe maps outside of image.");
            }

            return lastOperationSuccessful;
        }

        /// <summary>
        /// Applies the distance and offset type to the config. It returns true only when it
        /// switched a 3D method from Cylindrical to Planar correspondence finding. Example: a
        /// Cylindrical method given RoundSpecimenDiameter keeps its mode and returns false, while
        /// with any other offset type it becomes Planar and returns true. A 2D method always
        /// returns false.
        /// </summary>
        static bool ChangeDistanceToMeasuringPlane(Method method, decimal distanceToMeasuringPlane,
            PlaneOffsetTypeDto preferredPlaneOffsetTypeDto)
        {
            var preferredType = preferredPlaneOffsetTypeDto.ConvertTo<PlaneOffsetType>();
            method.MethodConfig.ChangeDistanceToMeasuringPlane(distanceToMeasuringPlane, preferredType);

            // The Distance Closest To Target mode requires the target plane offset type.
            // Otherwise change mode to Virtual Plane.
            if (method.MethodConfig is MethodConfig3D config3D &&
                config3D.CorrespondenceFindingMode == CorrespondenceFindingMode.Cylindrical &&
                preferredPlaneOffsetTypeDto != PlaneOffsetTypeDto.RoundSpecimenDiameter)
            {
                config3D.CorrespondenceFindingMode = CorrespondenceFindingMode.Planar;
                return true;
            }

            return false;
        }

        /// <summary>
        /// First handles probes that already map outside the image. Without permission it returns
        /// false without touching anything; otherwise it resets those probes and reports this
        /// through probesReset, which is only ever set to true. It then runs the 3D check.
        /// </summary>
        internal static bool RefreshProbePositionsIfNecessary(Method method,
            IDisplayCoordinatesMapperFactory mapperFactory,
            bool canResetProbes, ref bool probesReset)
        {
            if (method.AnyProbeMapsOutsideOfImage())
            {
                if (!canResetProbes)
                {
                    return false;
                }

                method.ResetProbesPositionIfMappingIsOutOfImage();
                probesReset = true;
            }

            return RefreshProbePosition3DIfNecessary(method, mapperFactory);
        }

        /// <summary>
        /// Returns false when a probe of a Planar or Cylindrical 3D method maps outside the image;
        /// otherwise it snaps the probes to the surface and returns true. Callers run it after the
        /// config change, so the mapper is created from the updated method.
        /// </summary>
        internal static bool RefreshProbePosition3DIfNecessary(Method method,
            IDisplayCoordinatesMapperFactory mapperFactory)
        {
            var config3D = method.MethodConfig as MethodConfig3D;
            if (config3D == null)
            {
                // This is 2D method.
                return true;
            }

            switch (config3D.CorrespondenceFindingMode)
            {
                case CorrespondenceFindingMode.Regular:
                case CorrespondenceFindingMode.Manual:
                    // The probe position does not depend on distance to measuring plane.
                    return true;
                case CorrespondenceFindingMode.Planar:
                case CorrespondenceFindingMode.Cylindrical:
                    // Planar and Cylindrical modes need a 3D mapper, and any other mapper type is
                    // treated as a logic error.
                    if (!(mapperFactory.Create(method) is IDisplayCoordinatesMapper3D mapper))
                    {
                        throw new InvalidOperationException("Logic error - IDisplayCoordinatesMapper3D is expected.");
                    }

                    var checkerMapped = PointPositionChecker.Create(mapper);
                    if (method.AnyProbeMapsOutsideOfImage(checkerMapped))
                    {
                        return false;
                    }

                    // Snapping happens only after the check has passed, so this method moves no
                    // probe when it returns false.
                    method.SnapToSurface(mapper);
                    return true;
                default:
                    // Any mode value not listed above throws instead of passing through.
                    throw new ArgumentOutOfRangeException("CorrespondenceFindingMode");
            }
        }

        static readonly ILogger Log = LogManager.GetLogger(typeof(ChangeDistanceToMeasuringPlaneHandlerBase));
    }
}
