/*
 * Starts a realtime measurement in response to a Mercury RT API command. Handle first sets which
 * notifications the Mercury RT output device should send. It then requires the open method to be a
 * RealtimeMethod, and calls the inherited parameterless Handle only when no method computer exists
 * yet. The constructor forwards most of its dependencies to StartMeasurementHandlerBase and keeps
 * only the Mercury RT device for itself.
 */
using Privenex.Application.Api.Commands;
using Privenex.Application.Common.Services;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Measurement.Services;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Devices;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Domain.Utilities;
using Privenex.Services.Accounts;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.Messaging.Protocols.MercuryRt;

namespace Privenex.Application.Devices.Commands.MercuryRt
{
    public class StartMeasurementHandler : StartMeasurementHandlerBase,
        IApiCommandHandler<MercuryRtStartMeasuring>
    {
        private readonly IMercuryRtOutputDevice _mercuryRtOutputDevice;
        public StartMeasurementHandler(IDomainApp app, ILightControlDeviceManager lightControlDeviceManager,
            ISettingsRepository<LightControlSettings> settingsRepository, IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository, IRealtimeImagePlayerRecorderSettingsFactory recorderSettingsFactory,
            IInputDevice[] inputDevices, IOutputDevice[] outputDevices, ILoginService loginService,
            IFolderSizeCache folderSizeCache, IRealtimeMeasurementNotificationService notificationService,
            IAppFilePaths appFilePaths, IBatchMeasurementController batchMeasurementController, IMercuryRtOutputDevice mercuryRtOutputDevice)
            : base(app,
                lightControlDeviceManager, settingsRepository, offlineMethod2dRepository, offlineMethod3dRepository,
                recorderSettingsFactory,
                inputDevices, outputDevices, loginService, folderSizeCache, notificationService, appFilePaths, batchMeasurementController)
        {
            _mercuryRtOutputDevice = mercuryRtOutputDevice;
        }

        public async Task Handle(MercuryRtStartMeasuring request, CancellationToken cancellationToken)
        {
            // Value notifications are switched on only when the request asks for them. When the
            // flag is false, this handler leaves that setting as it was.
            if (request.NotificationsSent)
            {
                _mercuryRtOutputDevice.EnableValueNotifications();
            }

            // The stopped notification is enabled on every start request. Because this happens
            // before the method check, it stays enabled even when the check below throws.
            _mercuryRtOutputDevice.EnableStoppedNotification();

            // A null Method also fails this pattern test. Having no open method and having a
            // non-realtime method both raise InvalidOperationException.
            if (App.Method is not RealtimeMethod)
            {
                throw new InvalidOperationException("Realtime method must be open.");
            }

            // When a method computer already exists, the request completes without calling the
            // base start again. A repeated start command therefore only updates the notification
            // settings.
            if (App.MethodComputer == null)
            {
                await Handle().ConfigureAwait(false);
            }
        }
    }
}
