/*
 * Opens a recorded offline method for post-processing as the app's current method. It checks that
 * the PostProcess feature is licensed, plus the 3D feature for 3D requests, and that no method is
 * open. It then picks a record, either the one named in the request or the latest one, and loads
 * the method through the base class. The method's own license check follows. All checks run before
 * the opening notification, so a rejected request publishes nothing. After the app opens the
 * method, the base `PostOpenMethod` runs, and its out-of-sync flag goes into the opened
 * notification with a flag saying whether the request came remotely.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Common.Services;
using Privenex.Application.Measurement.Commands;
using Privenex.Domain.Repositories;
using Privenex.Domain.Methods;
using Privenex.Domain.Common;
using Privenex.Infrastructure;
using Sentinel.Licensing;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles method open for post-process.
    /// </summary>
    public class OpenMethodForPostProcessHandler : OpenMethodHandlerBase, IQueueableRequestHandler<OpenMethodForPostProcessCommand>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(OpenMethodForPostProcessHandler));

        private readonly IDomainApp _app;
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Constructor for <see cref="OpenMethodForPostProcessHandler"/>.
        /// </summary>
        public OpenMethodForPostProcessHandler(
            IDomainApp app,
            ILicenseManager licenseManager,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IProbeIdGeneratorServiceInternal probeIdGeneratorService)
            : base(
                realtimeMethod2dRepository,
                realtimeMethod3dRepository,
                offlineMethod2dRepository,
                offlineMethod3dRepository,
                probeIdGeneratorService)
        {
            // The app and license manager are checked here. The repositories and probe-id service
            // go to the base constructor unchecked by this class.
            if (app == null)
                throw new ArgumentNullException(nameof(app));
            if (licenseManager == null)
                throw new ArgumentNullException(nameof(licenseManager));

            _app = app;
            _licenseManager = licenseManager;
        }

        /// <inheritdoc/>
        public Task Handle(OpenMethodForPostProcessCommand request, CancellationToken cancellationToken)
        {
            Log.Info($"Opening method '{request.MethodName}' for post-process...");

            // PostProcess is needed for both dimensions. A 3D request additionally needs
            // Measurement3D.
            if (!_licenseManager.IsFeatureAvailable(Feature.PostProcess))
                throw new NotSupportedException(
                    "Method cannot be opened for post-process. PostProcess license is required.");

            if (request.Is3D && !_licenseManager.IsFeatureAvailable(Feature.Measurement3D))
                throw new NotSupportedException(
                    "Method cannot be opened for post-process. 3D license is required.");

            if (_app.Method != null)
                throw new InvalidOperationException("Currently open method must be closed before.");

            // The record repository comes from the offline repository of the requested dimension,
            // keyed by method name.
            IRecordRepository recordRepository = (request.Is3D ? OfflineMethod3dRepository : OfflineMethod2dRepository).CreateRecordRepository(request.MethodName);
            // An explicit `InitialRecordName` wins. Otherwise the latest record folder is used,
            // and null from both means there is nothing to open.
            string initialRecordName = request.InitialRecordName ?? recordRepository.GetLatestRecordFolder(false);
            if (initialRecordName == null)
                throw new InvalidOperationException($"Method does not have any recorded measurement.");

            // The method must be loaded before the per-method license check, because that check
            // runs on the loaded instance.
            OfflineMethod method = LoadOfflineMethod(request.MethodName, initialRecordName, request.Is3D);

            // Check license.
            if (!method.CheckLicenseOnLoaded(_licenseManager))
                throw new NotSupportedException("This method is not supported by the current license.");

            // Published only after every check has passed and before the app holds the method.
            EventNotifier.Publish(new MethodPostProcessOpeningNotification(request.MethodName, request.Is3D));

            _app.OpenMethod(method);

            // Runs after `_app.OpenMethod`, so it sees the method as the open one. Its result is
            // reported, not thrown.
            bool wasInAutoInputDiagnosisOutOfSync = PostOpenMethod(method);

            // The `OpenMethodForPostProcessRemotely` subtype marks a request that came remotely.
            // The base command type counts as local.
            bool remotely = request is OpenMethodForPostProcessRemotely;

            EventNotifier.Publish(new MethodPostProcessOpenedNotification(request.MethodName, request.Is3D, wasInAutoInputDiagnosisOutOfSync, remotely));

            return Task.CompletedTask;
        }
    }
}
