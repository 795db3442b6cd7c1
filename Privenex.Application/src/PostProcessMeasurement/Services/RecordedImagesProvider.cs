/*
 * Serves the camera images recorded for one frame of the offline method that is open in the domain
 * app, and loads them on a background task. A request for any other method id returns null instead
 * of throwing, so callers must read null as "that method is no longer open". A missing images
 * accessor or a frame index outside the recording throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.PostProcessMeasurement.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Utils.Logger;

namespace Privenex.Application.PostProcessMeasurement.Services
{
    public class RecordedImagesProvider : IRecordedImagesProvider
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(RecordedImagesProvider));

        private readonly IDomainApp _app;

        public RecordedImagesProvider(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public async Task<RetainableList<CameraImageB>> GetRecordedImages(string methodId, int index, IList<int> requestedCameraIndices)
        {
            var offlineMethod = _app.Method as OfflineMethod;
            // If no offline method is open, offlineMethod?.Id is null, so any non-null methodId
            // takes this branch and gets null back.
            if (methodId != offlineMethod?.Id)
            {
                Log.Info($"Images for offline method {methodId} are requested but {offlineMethod?.Id} is found. Domain has changed via API probably.");
                return null;
            }
            if (offlineMethod.ImagesAccessor == null) { throw new InvalidOperationException("ImagesAccessor must be set."); }
            // The valid range is 0 to FramesCount - 1; with 10 recorded frames, index 10 throws.
            if (index < 0 || index >= offlineMethod.ImagesAccessor.FramesCount) { throw new ArgumentOutOfRangeException(nameof(index), $"Requested image index is '{index}' but only {offlineMethod.ImagesAccessor.FramesCount} images exists."); }

            // The requested camera indices are copied into a new list before the background task
            // reads them.
            return await Task.Run(() => offlineMethod.ImagesAccessor.GetImages(index, requestedCameraIndices.ToList())).ConfigureAwait(false);
        }
    }
}
