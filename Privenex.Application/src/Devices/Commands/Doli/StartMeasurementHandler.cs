/*
 * Starts a realtime measurement when a DoliBinaryStartMeasuring command arrives through the API
 * command path or the request queue, since the class implements both handler interfaces. The
 * constructor passes each dependency unchanged to StartMeasurementHandlerBase, and the base's
 * parameterless Handle performs the start. This class adds two guards: the open method must be a
 * RealtimeMethod, and App.MethodComputer must be null before the base is asked to start a
 * measurement.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Commands;
using Privenex.Application.Common.Services;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Measurement.Services;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Privenex.Services.Accounts;
using MediatR;
using Utility.Messaging.Protocols.DoliBinary;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.Doli
{
    public class StartMeasurementHandler : StartMeasurementHandlerBase,
        IApiCommandHandler<DoliBinaryStartMeasuring>,
        IQueueableRequestHandler<DoliBinaryStartMeasuring>
    {
        public StartMeasurementHandler(
            IDomainApp app,
            ILightControlDeviceManager lightControlDeviceManager,
            ISettingsRepository<LightControlSettings> settingsRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IRealtimeImagePlayerRecorderSettingsFactory recorderSettingsFactory,
            IInputDevice[] inputDevices,
            IOutputDevice[] outputDevices,
            ILoginService loginService,
            IFolderSizeCache folderSizeCache,
            IRealtimeMeasurementNotificationService notificationService,
            IAppFilePaths appFilePaths,
            IBatchMeasurementController batchMeasurementController) : base(app, lightControlDeviceManager,
            settingsRepository, offlineMethod2dRepository, offlineMethod3dRepository, recorderSettingsFactory,
            inputDevices, outputDevices, loginService, folderSizeCache, notificationService, appFilePaths,
            batchMeasurementController)
        {
        }

        public async Task Handle(DoliBinaryStartMeasuring request, CancellationToken cancellationToken)
        {
            // The is-check is false for a null Method as well as for a non-realtime one, so both
            // cases throw InvalidOperationException and nothing starts.
            if (!(App.Method is RealtimeMethod))
            {
                throw new InvalidOperationException("Realtime method must be open.");
            }

            // A non-null MethodComputer makes the command return quietly without starting again,
            // so a duplicate start command is harmless.
            if (App.MethodComputer == null)
            {
                await Handle().ConfigureAwait(false);
            }
        }
    }
}
