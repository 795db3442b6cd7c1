/*
 * Handles a StartMeasurement request, whether it arrives queued or through MediatR. It checks that
 * the request is present and then hands all work to the parameterless Handle inherited from
 * StartMeasurementHandlerBase. The constructor only forwards its services to that base, so the
 * device, settings, repository, login and notification dependencies are used there, not here.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using MediatR;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Cameras;
using Privenex.Domain.Utilities;
using Privenex.Domain.Devices;
using Privenex.Application.Common.Services;
using Privenex.Services.Accounts;
using Privenex.Application.Measurement.Services;
using Privenex.Application.Requests.Measurement.Commands;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Commands
{
    /// <summary>
    /// Handler for <see cref="StartMeasurement"/> request.
    /// </summary>
    public class StartMeasurementHandler : StartMeasurementHandlerBase, IQueueableRequestHandler<StartMeasurement>, IRequestHandler<StartMeasurement>
    {
        /// <summary>
        /// Every dependency goes straight to the base constructor, and this class keeps no fields
        /// of its own.
        /// </summary>
        public StartMeasurementHandler(IDomainApp app, ILightControlDeviceManager lightControlDeviceManager,
                ISettingsRepository<LightControlSettings> settingsRepository,
                IOfflineMethod2dRepository offlineMethod2dRepository,
                IOfflineMethod3dRepository offlineMethod3dRepository,
                IRealtimeImagePlayerRecorderSettingsFactory recorderSettingsFactory,
                IInputDevice[] inputDevices, IOutputDevice[] outputDevices,
                ILoginService loginService, IFolderSizeCache folderSizeCache,
                IRealtimeMeasurementNotificationService notificationService,
                IAppFilePaths appFilePaths, IBatchMeasurementController batchMeasurementController) : base(app, lightControlDeviceManager, settingsRepository,
                offlineMethod2dRepository, offlineMethod3dRepository, recorderSettingsFactory,
                inputDevices, outputDevices, loginService, folderSizeCache,
                notificationService, appFilePaths, batchMeasurementController)
        {
        }

        /// <inheritdoc/>
        public async Task Handle(StartMeasurement request, CancellationToken cancellationToken)
        {
            // No property of the request is read here, so this check only rejects a missing
            // request before the base logic starts.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // ConfigureAwait(false) lets the continuation run off the caller's synchronization
            // context. Any exception from the base Handle propagates to the caller.
            await Handle().ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
