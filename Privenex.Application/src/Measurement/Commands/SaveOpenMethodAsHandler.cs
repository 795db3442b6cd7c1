/*
 * Saves the open realtime method under a new name in the realtime repository that matches its
 * dimensionality. The 2D or 3D repositories and calibration cache are chosen from the method's
 * Is3D flag. A new name must not clash with any realtime or offline method of the same
 * dimensionality. Saving under the method's current id skips that check and writes to the same
 * name. After a rename, the cache of methods referencing calibrations is invalidated. Nothing is
 * saved while a measurement computer is running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Commands
{
    public class SaveOpenMethodAsHandler : IQueueableRequestHandler<SaveOpenMethodAs>
    {
        private readonly IDomainApp _app;
        /// <summary>
        /// The 2D and 3D constructor parameters are kept under shared base interfaces, so Handle
        /// can put either one into a single variable according to Is3D.
        /// </summary>
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibration2dCache;
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibration3dCache;


        public SaveOpenMethodAsHandler(
            IDomainApp app,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IMethodsReferencingCalibration2dCache methodsReferencingCalibration2dCache,
            IMethodsReferencingCalibration3dCache methodsReferencingCalibration3dCache)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _realtimeMethod2dRepository = realtimeMethod2dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
            _realtimeMethod3dRepository = realtimeMethod3dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
            _methodsReferencingCalibration2dCache = methodsReferencingCalibration2dCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibration2dCache));
            _methodsReferencingCalibration3dCache = methodsReferencingCalibration3dCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibration3dCache));
        }

        public Task Handle(SaveOpenMethodAs request, CancellationToken cancellationToken)
        {
            // If no matching realtime method is open, the handler returns quietly instead of
            // throwing.
            if (!request.TryGetRealtimeMethodIdentity(_app, out var methodToSave))
                return Task.CompletedTask;

            if (_app.MethodComputer != null)
                throw new InvalidOperationException("Cannot save method whilst measurement is running.");

            var realtimeMethodRepo = methodToSave.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            var offlineMethodRepo = methodToSave.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var methodsReferencingCalibrationAggregateCache = methodToSave.Is3D ? _methodsReferencingCalibration3dCache : _methodsReferencingCalibration2dCache;

            // Name checks run only when the name changes; for example, saving "A" as "A" writes to
            // the same name, while saving "A" as "B" throws if a realtime or offline "B" already
            // exists.
            if (methodToSave.Id != request.NewMethodName)
            {
                // Both the realtime and offline repositories of the same dimensionality are
                // checked, so a realtime method cannot take an offline method's name; repositories
                // of the other dimensionality are not consulted.
                if (realtimeMethodRepo.Contains(request.NewMethodName))
                    throw new InvalidOperationException("The requested method name conflicts with an existing realtime method.");
                if (offlineMethodRepo.Contains(request.NewMethodName))
                    throw new InvalidOperationException("The requested method name conflicts with an existing offline method.");
            }

            realtimeMethodRepo.SaveAs(request.NewMethodName, methodToSave);

            // The calibration-reference cache is invalidated only on a name change, because
            // writing under the same name leaves the set of method names as it was.
            if (methodToSave.Id != request.NewMethodName)
                methodsReferencingCalibrationAggregateCache.InvalidateCache();
            
            return Task.CompletedTask;
        }

    }
}
