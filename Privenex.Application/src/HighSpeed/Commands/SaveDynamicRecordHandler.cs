/*
 * Copies a range of images held in memory by the dynamic recorder group into a record folder of an
 * offline method. It first checks three things: that the group is open, that the range fits within
 * the stored image count, and that the realtime method exists in the 2D or 3D repository selected
 * by Is3D. It then creates the record folder and saves a shallow offline copy of the method into
 * it. Finally it writes the images on a thread-pool task while the request's progress dialog
 * follows along.
 */
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;

using GalriNor.Types.Utilities;

using MediatR;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Utility.QueueableRequest;

namespace Privenex.Application.HighSpeed.Commands;

/// <summary>
/// Handles a command to save dynamic recorder where all recorded data is captured.
/// A method has to be defined for the dynamic recording task, otherwise an
/// exception is thrown. The images are stored in a record of the offline
/// method created from that method.
/// </summary>
public class SaveDynamicRecordHandler : IQueueableRequestHandler<SaveDynamicRecord>
{
	private readonly IDomainApp _app;
    private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
    private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
    private readonly IOfflineMethodRepository _offlineMethod2dRepository;
    private readonly IOfflineMethodRepository _offlineMethod3dRepository;

	public SaveDynamicRecordHandler(IDomainApp app,
    IRealtimeMethod2dRepository realtimeMethod2dRepository,
    IRealtimeMethod3dRepository realtimeMethod3dRepository,
    IOfflineMethod2dRepository offlineMethod2dRepository,
    IOfflineMethod3dRepository offlineMethod3dRepository)
	{
	  _app = app;
      _realtimeMethod2dRepository = realtimeMethod2dRepository;
	  _realtimeMethod3dRepository = realtimeMethod3dRepository;
      _offlineMethod2dRepository = offlineMethod2dRepository;
      _offlineMethod3dRepository = offlineMethod3dRepository;
	}

	/// <inheritdoc/>
	public async Task Handle(SaveDynamicRecord request, CancellationToken ct)
	{
	  if (_app.DynamicRecorderGroup?.IsOpen != true)
	  {
		throw new InvalidOperationException("DynamicRecorderGroup is not open.");
	  }

	  // End may equal the stored count. With 100 stored images, a range ending at 100 passes and
	  // one ending at 101 is rejected.
	  if (request.RecordRange.Start < 0 || request.RecordRange.End > _app.DynamicRecorderGroup.StoredMultiImageCount)
	  {
		throw new ArgumentException("The requested range size exceeds the number of stored images.");
	  }

	  // Is3D selects both this realtime repository and, below, the offline repository, so the
	  // method and its record stay in the same dimensionality.
	  var realtimeMethodRepository = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
	  if (!realtimeMethodRepository.Contains(request.MethodId))
	  {
		throw new ArgumentException($"Requested method '{request.MethodId}' has not been found.");
	  }

      // The record repository is scoped to the method's ID, so the record folder belongs to that
      // offline method.
      var recordRepository = (request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository).CreateRecordRepository(request.MethodId);

	  string saveDirPath = recordRepository.GetRecordFolder(request.RecordName);
	  if (!Directory.Exists(saveDirPath))
	  {
		Directory.CreateDirectory(saveDirPath);
	  }

      // The offline method is saved into the record folder before any image is written, so it is
      // already on disk even if image saving later fails or is cancelled.
      var offlineMethod = realtimeMethodRepository.Load(request.MethodId).ToShallowOfflineMethod(saveDirPath);
      recordRepository.Save(offlineMethod);

	  request.ProgressDialog.Min = request.RecordRange.Start;
	  // With a range of Start 10 and End 50, the dialog spans 10 to 49, treating End as one past
	  // the last image.
	  request.ProgressDialog.Max = request.RecordRange.End - 1;

	  // Progress<T> posts each report to the synchronization context captured here, so dialog
	  // updates run on the calling context rather than on the saving thread.
	  var progress = new Progress<int>(i => request.ProgressDialog.Value = i);

	  // The token goes to SaveImages so that saving can stop midway; passed to Task.Run, it only
	  // prevents a start that has not yet happened.
	  await Task.Run(() => _app.DynamicRecorderGroup.SaveImages(saveDirPath, request.RecordRange, progress, ct)
	  									, ct).ConfigureAwait(false);
	}
}
