/*
 * Saves a range of images held by the open high-speed recorder group to disk, as a record of an
 * existing realtime method. Handle checks that the group is open and that the range fits the
 * stored image count. It picks the 2D or 3D repositories from request.Is3D, creates the record
 * folder and saves a shallow offline method into it. It then writes the images into the same
 * folder on a worker thread, while a progress dialog follows the image index.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    public class SaveHighSpeedRecordHandler : IQueueableRequestHandler<SaveHighSpeedRecord>
    {
        private readonly IDomainApp _app;
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public SaveHighSpeedRecordHandler(IDomainApp app, IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository, IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _app = app;
            _realtimeMethod2dRepository = realtimeMethod2dRepository;
            _realtimeMethod3dRepository = realtimeMethod3dRepository;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
        }

        public async Task Handle(SaveHighSpeedRecord request, CancellationToken ct)
        {
            if (_app.HighSpeedRecorderGroup?.IsOpen != true) throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
            // Start must be non-negative and End may equal StoredMultiImageCount, so End is
            // exclusive: with 100 stored images, a range of 0 to 100 passes.
            if (request.RecordRange.Start < 0 || request.RecordRange.End > _app.HighSpeedRecorderGroup.StoredMultiImageCount)
                throw new ArgumentException("The requested range size exceeds the number of stored images.");

            // The realtime and offline repositories are both chosen by the same Is3D flag, so the
            // method id is looked up in a matching 2D or 3D pair.
            IRealtimeMethodRepository realtimeRepository = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            if (!realtimeRepository.Contains(request.MethodId)) throw new ArgumentException($"Requested method '{request.MethodId}' has not been found.");

            IOfflineMethodRepository offlineMethodRepository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            IRecordRepository recordRepository = offlineMethodRepository.CreateRecordRepository(request.MethodId);
            string directoryPath = recordRepository.GetRecordFolder(request.RecordName);
            // The folder must exist before the shallow method and the images are written into it.
            if (!Directory.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);

            var method = realtimeRepository.Load(request.MethodId);
            // The offline method gets the record folder path and is saved before any image is
            // written.
            var shallowOfflineMethod = method.ToShallowOfflineMethod(directoryPath);
            recordRepository.Save(shallowOfflineMethod);

            request.ProgressDialog.Min = request.RecordRange.Start;
            // Progress values are image indices, so Max is End - 1: a range of 10 to 20 shows 10
            // through 19.
            request.ProgressDialog.Max = request.RecordRange.End - 1;
            var progress = new Progress<int>(i => request.ProgressDialog.Value = i);
            // The token passed to Task.Run only stops the work from starting; once SaveImages
            // runs, cancellation depends on its own use of ct.
            await Task.Run(() => _app.HighSpeedRecorderGroup.SaveImages(directoryPath, request.RecordRange, progress, ct), ct).ConfigureAwait(false);
        }
    }
}
