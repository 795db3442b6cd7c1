/*
 * Finds which stored 3D methods, realtime and offline, are affected by a modified stereo
 * calibration. Handle unwraps the request's calibrations into one Calibration3D and passes it,
 * with the calibration name, to FindAffectedMethods once per repository. For each stored method
 * bound to that name, a joined mapper is built from the method's primary and secondary regions of
 * interest and the offset from GetCsOffsetForMode. The method is reported when
 * AnyProbeMapsOutsideOfImage returns true for a checker over that mapper. Methods that cannot be
 * processed are logged and left out, so one bad method does not fail the query.
 */
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Repositories;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Utils.Logger;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Calibration.Queries
{
    public class GetAffected3DMethodsByModifiedCalibrationHandler : IQueueableRequestHandler<GetAffected3DMethodsByModifiedCalibration, AffectedMethodsDto>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(GetAffected3DMethodsByModifiedCalibrationHandler));
        private readonly IRealtimeMethod3dRepository _methodRepository;
        private readonly IOfflineMethod3dRepository _offlineMethodRepository;

        public GetAffected3DMethodsByModifiedCalibrationHandler(
            IRealtimeMethod3dRepository methodRepository,
            IOfflineMethod3dRepository offlineMethodRepository)
        {
            _methodRepository = methodRepository ?? throw new ArgumentNullException(nameof(methodRepository));
            _offlineMethodRepository = offlineMethodRepository ?? throw new ArgumentNullException(nameof(offlineMethodRepository));
        }

        public Task<AffectedMethodsDto> Handle(GetAffected3DMethodsByModifiedCalibration request, CancellationToken cancellationToken)
        {
            // Every item in Calibrations must be a StandardCalibration3D; any other type makes the
            // Cast throw before a repository is read.
            var stereoCalibrations = request.Calibrations.Cast<StandardCalibration3D>().Select(v => v.Calibration).ToArray();
            var calibName = request.CalibrationName;
            // The third constructor argument is passed as null; this object is used only to build
            // per-method mappers in FindAffectedMethods.
            var modifiedCalibration3D = new Calibration3D(request.CalibrationName, stereoCalibrations, null);
            var dto = new AffectedMethodsDto
            {
                RealtimeMethods = FindAffectedMethods(calibName, _methodRepository, modifiedCalibration3D),
                OfflineMethods = FindAffectedMethods(calibName, _offlineMethodRepository, modifiedCalibration3D),
            };
            // All work runs synchronously on the calling thread, so the returned task is already
            // completed.
            return Task.FromResult(dto);
        }

        private static IList<string> FindAffectedMethods(string calibName, IMultipleEntitiesRepository repository, Calibration3D calibrations)
        {
            var result = new List<string>();
            var methodNames = repository.FindAll();
            foreach (var methodName in methodNames)
            {
                try
                {
                    var method = repository.LoadMethodAsReadOnly(methodName);
                    // This is a plain string comparison, so it is ordinal and case-sensitive;
                    // methods bound to any other calibration name are skipped before their 3D
                    // config is touched.
                    if (method.MethodConfig.CalibrationName != calibName)
                    {
                        continue;
                    }

                    // A method whose config is not a MethodConfig3D throws here and lands in the
                    // catch below.
                    var methodConfig3d = (MethodConfig3D)method.MethodConfig;
                    methodConfig3d.ExtractCameraPairRoIs(method.ImageSetup, out var roiPrimary, out var roiSecondary);
                    var mapper = calibrations.CreateJoinedMapper(methodConfig3d.GetCsOffsetForMode(), roiPrimary, roiSecondary);
                    var checker = PointPositionChecker.Create(mapper);
                    if (method.AnyProbeMapsOutsideOfImage(checker))
                    {
                        result.Add(methodName);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure for one method, whether loading, casting or mapping, only logs a
                    // warning and leaves that method out; the loop continues with the next name.
                    Log.Warn($"Method '{methodName}' could not be loaded.", ex);
                }
            }

            return result;
        }
    }
}
