/*
 * Deletes a method by id from both the realtime and the offline repository it is given, then
 * invalidates the calibration-reference cache. Afterwards it checks that the offline data folder
 * for that id no longer exists on disk. Subclasses fix the dimension by passing in matching 2D or
 * 3D repositories and cache, and by exposing a public `Handle` for their own request type.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Utils.Logger;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles method file deletion.
    /// </summary>
    public abstract class DeleteMethodFileHandlerBase<T> where T : class, ICalibration
    {
        /// <summary>
        /// The field is static per closed generic type, so the 2D and 3D variants each get their
        /// own logger.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DeleteMethodFileHandlerBase<T>));

        private readonly IRealtimeMethodRepository _realtimeMethodRepository;
        private readonly IOfflineMethodRepository _offlineMethodRepository;
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibrationCache;

        /// <summary>
        /// Constructor for <see cref="DeleteMethodFileHandlerBase{T}" />.
        /// </summary>
        protected DeleteMethodFileHandlerBase(
            IRealtimeMethodRepository realtimeMethodRepository,
            IOfflineMethodRepository offlineMethodRepository,
            IMethodsReferencingCalibrationCache methodsReferencingCalibrationCache)
        {
            _realtimeMethodRepository = realtimeMethodRepository ?? throw new ArgumentNullException(nameof(realtimeMethodRepository));
            _offlineMethodRepository = offlineMethodRepository ?? throw new ArgumentNullException(nameof(offlineMethodRepository));
            _methodsReferencingCalibrationCache = methodsReferencingCalibrationCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibrationCache));
        }

        /// <inheritdoc />
        protected async Task Handle(DeleteMethodFileBase request, CancellationToken cancellationToken)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Each repository is checked first, so an id present in only one repository, or in
            // neither, is removed where it exists and no error is raised.
            if (_realtimeMethodRepository.Contains(request.MethodId))
                _realtimeMethodRepository.Remove(request.MethodId);

            if (_offlineMethodRepository.Contains(request.MethodId))
            {
                // Offline removal runs on the thread pool and is awaited. If the token is already
                // cancelled before the work starts, the await throws and the cache invalidation
                // and folder check below are skipped, even though the realtime entry may already
                // be gone.
                await Task.Run(() =>
                {
                    _offlineMethodRepository.Remove(request.MethodId);
                }, cancellationToken).ConfigureAwait(false);
            }

            // The cache is invalidated on every call that reaches here, whether or not anything
            // was removed.
            _methodsReferencingCalibrationCache.InvalidateCache();

            // No check required, simply control that strorage is removed completely.
            string methodFolder = _offlineMethodRepository.GetMethodDataFolder(request.MethodId);
            // The exception is thrown after both repositories have already been changed. Nothing
            // is restored.
            if (Directory.Exists(methodFolder))
                throw new InvalidOperationException("Logic error - offline method data folder was not completely removed during method deletion.");

            // Logged only when the folder check passes.
            Log.Info($"Method '{request.MethodId}' deleted.");
        }
    }
}
