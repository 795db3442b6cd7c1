/*
 * Provides the shared flow for deleting a calibration of either dimension together with the
 * methods that depend on it. Handle asks the referencing cache for method IDs and deletes each one
 * through the subclass's DeleteMethod. It then removes the calibration if the repository still
 * holds it, and finally invalidates the cache. Subclasses supply the repository, the cache and the
 * per-method delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using MediatR;
using System.Threading;
using Privenex.Application.Methods.Commands;

namespace Privenex.Application.Calibration.Commands
{
    public abstract class DeleteCalibrationFileHandlerBase<T> where T : class, Domain.Calibrations.ICalibration
    {
        private readonly IRepository<T> _calibrationRepository;
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibrationCache;

        protected DeleteCalibrationFileHandlerBase(IRepository<T> calibrationRepository, IMethodsReferencingCalibrationCache methodsReferencingCalibrationCache)
        {
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
            _methodsReferencingCalibrationCache = methodsReferencingCalibrationCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibrationCache));
        }

        protected async Task Handle(DeleteCalibrationFileBase request, CancellationToken cancellationToken)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Method IDs are looked up by calibration name; an empty result skips straight to
            // removing the calibration.
            var methodsToDelete = _methodsReferencingCalibrationCache.GetMethodNamesReferencingCalibration(request.CalibrationName);
            foreach (string methodId in methodsToDelete)
            {
                // Methods are deleted one at a time in sequence. If one throws, the methods
                // already processed are gone, but the rest, the calibration and the cache state
                // are left as they were.
                await DeleteMethod(methodId, cancellationToken).ConfigureAwait(false);
            }

            // A calibration already absent from the repository is not an error; its referencing
            // methods are still deleted, and the cache is still invalidated.
            if (_calibrationRepository.Contains(request.CalibrationName))
                _calibrationRepository.Remove(request.CalibrationName);

            // Invalidation comes last, so later lookups are rebuilt only after both the methods
            // and the calibration have been removed.
            _methodsReferencingCalibrationCache.InvalidateCache();
        }

        protected abstract Task DeleteMethod(string methodId, CancellationToken cancellationToken);
    }
}
