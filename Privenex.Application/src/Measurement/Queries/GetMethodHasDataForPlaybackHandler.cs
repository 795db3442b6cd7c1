/*
 * Answers whether recorded image data exists for playback of the open real-time method. It builds
 * player/recorder settings for the temporary measurement image folder from the camera manager and
 * the method, then asks RecordedImagesAccessor whether data is present for the method's camera
 * count. If there is no real-time method or no camera manager, the answer is false.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Measurement.Queries
{
    using MediatR;
    using Privenex.Application.Requests.Measurement.Queries;
    using Privenex.Application.Common.Requests;
    using Privenex.Domain.Common;
    using Privenex.Domain.Cameras;
    using System;
    using CameraLibrary.Common.ImageSource.RandomAccess;

    /// <summary>
    /// This is registered as a plain MediatR request handler, not a queueable one.
    /// </summary>
    public class GetMethodHasDataForPlaybackHandler : IRequestHandler<GetMethodHasDataForPlayback, bool>
    {
        private readonly IDomainApp _app;
        private readonly IAppFilePaths _appFilePaths;
        private readonly IRealtimeImagePlayerRecorderSettingsFactory _imagePlayerRecorderSettingsFactory;

        public GetMethodHasDataForPlaybackHandler(IDomainApp app,
            IAppFilePaths appFilePaths,
            IRealtimeImagePlayerRecorderSettingsFactory imagePlayerRecorderSettingsFactory)
        {
            this._app = app;
            this._appFilePaths = appFilePaths;
            this._imagePlayerRecorderSettingsFactory = imagePlayerRecorderSettingsFactory;
        }

        public Task<bool> Handle(GetMethodHasDataForPlayback request, CancellationToken cancellationToken)
        {
            if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
                return Task.FromResult(false);

            // The camera manager is checked before the factory call because the settings are built
            // from it.
            if (_app.CameraManager is null)
                return Task.FromResult(false);


            var settings = _imagePlayerRecorderSettingsFactory
                .Create(_appFilePaths.TempMeasurementImageDataFolder, _app.CameraManager, method);

            // Only the recorded-image settings type is handled; any other settings object from the
            // factory throws NotSupportedException instead of returning false.
            if (!(settings is CameraLibrary.Common.ImageSource.PlayerRecorder.ImagePlayerRecorderSettings imageRecorderSettings))
                throw new NotSupportedException("At the moment only configuration for recorded images is supported.");

            // The method's configured camera count is passed to the recorded-data check together
            // with the settings.
            return Task.FromResult(RecordedImagesAccessor
                .HaveRecordedData(method.CameraSetup.CameraCount, imageRecorderSettings));
        }
    }
}
