/*
 * Checks which stored methods would be affected if a named 2D calibration were replaced by a
 * modified one. Handle builds a candidate Calibration2D from the request's computed calibrations
 * and runs the same scan over the realtime and the offline method repositories. The scan keeps
 * only methods configured for that calibration name. It reports those in which some probe would
 * map outside the image under the candidate. Methods that fail to load or check are logged and
 * left out rather than failing the query, and the result comes back as an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.CoordinateSystem;
using Utils.Logger;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    public class GetAffectedMethodsByModifiedCalibrationHandler : IQueueableRequestHandler<GetAffectedMethodsByModifiedCalibration, AffectedMethodsDto>
    {
        private readonly IRealtimeMethod2dRepository _methodRepository;
        private readonly IOfflineMethod2dRepository _offlineMethodRepository;

        private static readonly ILogger Log = LogManager.GetLogger(typeof(GetAffectedMethodsByModifiedCalibrationHandler));

        public GetAffectedMethodsByModifiedCalibrationHandler(IRealtimeMethod2dRepository methodRepository,
            IOfflineMethod2dRepository offlineMethodRepository)
        {
            _methodRepository = methodRepository ?? throw new ArgumentNullException(nameof(methodRepository));
            _offlineMethodRepository = offlineMethodRepository ?? throw new ArgumentNullException(nameof(offlineMethodRepository));
        }

        public Task<AffectedMethodsDto> Handle(GetAffectedMethodsByModifiedCalibration request, CancellationToken cancellationToken)
        {
            // Create a new calibration 2D object
            var monoCalibs = request.ComputedCalibrations.Cast<ComputedCalibration2D>().Select(c => c.Calibration).ToArray();
            // Every element of ComputedCalibrations must be a ComputedCalibration2D, since Cast
            // throws InvalidCastException otherwise; the per-camera calibrations keep their order
            // and the candidate reuses the request's name.
            var newCalibration2D = new Calibration2D(request.CalibrationName, monoCalibs);

            var affectedRealtimeMethods = FindAffectedMethods(request.CalibrationName, _methodRepository, newCalibration2D);
            // Both scans test against the same candidate object, and the realtime list is built
            // first; an exception from either FindAll call propagates because it happens outside
            // the per-method try.
            var affectedOfflineMethods = FindAffectedMethods(request.CalibrationName, _offlineMethodRepository, newCalibration2D);

            return Task.FromResult(new AffectedMethodsDto
            {
                RealtimeMethods = affectedRealtimeMethods,
                OfflineMethods = affectedOfflineMethods
            });
        }

        /// <summary>
        /// Returns the ids of methods whose config names calibName exactly (case-sensitive ==) and
        /// that have at least one probe outside the image under calibration, in FindAll order; an
        /// empty repository gives an empty list.
        /// </summary>
        private static IList<string> FindAffectedMethods(string calibName, IMultipleEntitiesRepository repository, Calibration2D calibration)
        {
            var affectedMethods = new List<string>();

            // Load all method ids
            var methodIds = repository.FindAll();

            foreach (var methodId in methodIds)
            {
                // The try wraps loading as well as the offset, mapper and checker work, so an
                // exception at any of these steps only omits that method with a warning.
                try
                {
                    var method = repository.LoadMethodAsReadOnly(methodId);
                    if (method.MethodConfig.CalibrationName == calibName)
                    {
                        // The distance is converted to double and applied towards the camera, so
                        // each method is checked at its own measuring plane, e.g. a distance of 50
                        // gives an offset of 50.0.
                        var offset = CoordinateSystemOffset.TowardsCamera((double)method.MethodConfig.DistanceToMeasuringPlane);
                        var aoIs = method.ImageSetup.AoIs;
                        // Create a point position checker for the new calibration
                        var checker = PointPositionChecker.Create(calibration.CreateJoinedMapper(offset, aoIs));

                        // Check if any probe center will be outside of the ROI or AoI with the new calibration
                        if (method.AnyProbeMapsOutsideOfImage(checker))
                        {
                            affectedMethods.Add(methodId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Skip methods that cannot be loaded or cause errors
                    Log.Warn($"Method '{methodId}' could not be loaded.", ex);
                    continue;
                }
            }

            return affectedMethods;
        }
    }
}
