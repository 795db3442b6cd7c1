/*
 * Starts a test through the API by running the measurement-start logic inherited from
 * StartMeasurementHandlerBase. This handler adds no logic of its own; the request's fields are not
 * read at all.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Services;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Measurement.Services;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Privenex.Services.Accounts;
using MediatR;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexStartTestHandler : StartMeasurementHandlerBase, IApiCommandHandler<PrivenexStartTest>
    {
        /// <summary>
        /// Every dependency is passed straight to the base constructor: the app, light control
        /// devices and settings, offline method repositories, recorder settings, input and output
        /// devices, login, folder size cache, notifications, file paths and the batch measurement
        /// controller.
        /// </summary>
        public PrivenexStartTestHandler(IDomainApp app, ILightControlDeviceManager lightControlDeviceManager, ISettingsRepository<LightControlSettings> settingsRepository, IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository, IRealtimeImagePlayerRecorderSettingsFactory recorderSettingsFactory, IInputDevice[] inputDevices, IOutputDevice[] outputDevices, ILoginService loginService, IFolderSizeCache folderSizeCache, IRealtimeMeasurementNotificationService notificationService, IAppFilePaths appFilePaths, IBatchMeasurementController batchMeasurementController) : base(app, lightControlDeviceManager, settingsRepository, offlineMethod2dRepository, offlineMethod3dRepository, recorderSettingsFactory, inputDevices, outputDevices, loginService, folderSizeCache, notificationService, appFilePaths, batchMeasurementController)
        {
        }

        public async Task Handle(PrivenexStartTest request, CancellationToken cancellationToken)
        {
            // The parameterless base Handle is awaited, so both the request and the cancellation
            // token go unused.
            await Handle().ConfigureAwait(false);
        }
    }
}
