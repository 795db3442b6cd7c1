/*
 * Trims an offline method's recorded images down to the computed frames. It orders the reference
 * and end indices, then selects every step-th frame between them, optionally keeping all frames
 * outside that span. It crops the image store to that selection on a background task. It then
 * removes the stored results, rewrites the record range with step 1, saves the record and
 * invalidates the cached folder size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using MediatR;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class TrimRecordedImageDataHandler : IQueueableRequestHandler<TrimRecordedImageData>
    {
        private readonly IDomainApp _app;
        private readonly IOfflineMethod2dRepository _offlineMethod2dRepository;
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;
        private readonly IFolderSizeCache _folderSizeCache;

        public TrimRecordedImageDataHandler(IDomainApp app,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IFolderSizeCache folderSizeCache)
        {
            _app = app;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _folderSizeCache = folderSizeCache;
        }

        public async Task Handle(TrimRecordedImageData request, CancellationToken cancellationToken)
        {
            if (!request.TryGetOfflineMethodIdentity(_app, out var method))
            {
                throw new InvalidOperationException("An offline method must be open.");
            }

            if (method.ImagesAccessor is null)
            {
                throw new InvalidOperationException("ImagesAccessor must be set.");
            }

            if (method.ResultsInfo is not null)
            {
                throw new NotSupportedException("Offline method data loaded from results cannot be trimmed.");
            }

            int startIndex;
            int endIndex;
            // Swapping puts the smaller index first, so a method whose end index lies before its
            // reference index trims the same span.
            if (method.EndIndex >= method.ReferenceIndex)
            {
                startIndex = method.ReferenceIndex;
                endIndex = method.EndIndex;
            }
            else
            {
                startIndex = method.EndIndex;
                endIndex = method.ReferenceIndex;
            }

            var selectedIndices = EnumerateSelectedIndices(startIndex, endIndex, method.ComputationStep,
                method.ImagesAccessor.FramesCount, request.IsKeepNotComputedRangeAsIs).ToList();

            request.ProgressDialog.Min = 0;
            // The maximum is the number of frames outside the selection. With 100 frames and 84
            // selected it is 16; with 5 selected it is 95.
            request.ProgressDialog.Max = method.ImagesAccessor.FramesCount - selectedIndices.Count;

            var progress = new Progress<int>(i => { request.ProgressDialog.Value = i; });
            // The token is passed only to Task.Run. It can stop the task from starting, but
            // CropImages itself never sees it.
            await Task.Run(() => { method.ImagesAccessor.CropImages(selectedIndices, progress); }, cancellationToken)
                .ConfigureAwait(false);

            IOfflineMethodRepository offlineMethodRepository = method.Is3D
                ? _offlineMethod3dRepository
                : _offlineMethod2dRepository;
            var recordRepository = offlineMethodRepository.CreateRecordRepository(method.Id);
            recordRepository.RemoveAllResults(method.RecordName);

            // This is the number of steps in the span. For example, start 10, end 30 and step 5
            // give 4, matching the five frames 10, 15, 20, 25 and 30 that now sit next to each
            // other.
            int count = (endIndex - startIndex) / method.ComputationStep;
            // If the frames before the span are kept, the computed frames still begin at
            // startIndex after cropping; otherwise they begin at 0.
            method.RecordInfo.ReferenceIndex = request.IsKeepNotComputedRangeAsIs ? startIndex : 0;
            method.RecordInfo.EndIndex = method.ReferenceIndex + count;
            method.RecordInfo.ComputationStep = 1;

            recordRepository.Save(method);

            var recordFolderPath = recordRepository.GetRecordFolder(method.RecordName);
            _folderSizeCache.InvalidateFolder(recordFolderPath);

            Log.Info("Successfully trimmed recorded image data.");
        }

        /// <summary>
        /// Yields ascending indices without duplicates. For example, 100 frames, start 10, end 30,
        /// step 5 and keep set yield 0 to 9, then 10, 15, 20, 25 and 30, then 31 to 99, which is 84
        /// indices.
        /// </summary>
        private static IEnumerable<int> EnumerateSelectedIndices(int startIndex, int endIndex, int computationStep,
            int framesCount, bool isKeepNotComputedRangeAsIs)
        {
            if (isKeepNotComputedRangeAsIs)
            {
                for (int i = 0; i < startIndex; i++)
                {
                    yield return i;
                }
            }

            // If the span is not a whole number of steps, the end frame is skipped. With start 10,
            // end 32 and step 5 the loop stops at 30, and frames 31 and 32 survive only when keep
            // is set.
            for (int i = startIndex; i <= endIndex; i += computationStep)
            {
                yield return i;
            }

            if (isKeepNotComputedRangeAsIs)
            {
                for (int i = endIndex + 1; i < framesCount; i++)
                {
                    yield return i;
                }
            }
        }

        private static readonly ILogger Log = LogManager.GetLogger(typeof(TrimRecordedImageDataHandler));
    }
}
