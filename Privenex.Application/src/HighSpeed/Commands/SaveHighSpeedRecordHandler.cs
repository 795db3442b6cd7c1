/*
 * Writes a range of the high-speed recorder group's recorded images into a record folder belonging
 * to an offline method. The group must be open, and the range must lie within the recorded image
 * count. The realtime method must be found in the 2D or 3D repository chosen by Is3D. Once those
 * checks pass, the handler ensures the record folder exists and stores a shallow offline copy of
 * the method there. The images are then saved on a thread-pool task, with progress routed to the
 * request's dialog.
 */
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;

using MediatR;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Utility.QueueableRequest;

namespace Privenex.Application.HighSpeed.Commands;

/// <summary>
/// Handles a command to save high-speed recorder.
/// A method has to be defined for the high-speed recording task, otherwise an
/// exception is thrown. The images are stored in a record of the offline
/// method created from that method.
/// </summary>
public class SaveHighSpeedRecordHandler : IQueueableRequestHandler<SaveHighSpeedRecord>
{
	private readonly IDomainApp _app;
    private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
    private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
    private readonly IOfflineMethodRepository _offlineMethod2dRepository;
    private readonly IOfflineMethodRepository _offlineMethod3dRepository;

	public SaveHighSpeedRecordHandler(IDomainApp app,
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
	public async Task Handle(SaveHighSpeedRecord request, CancellationToken ct)
	{
	  if (_app.HighSpeedRecorderGroup?.IsOpen != true)
	  {
		throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
	  }

	  // The upper bound is inclusive of the count. With 40 recorded images, End = 40 is accepted
	  // and End = 41 throws.
	  if (request.RecordRange.Start < 0 || request.RecordRange.End > _app.HighSpeedRecorderGroup.RecordedMultiImageCount)
	  {
		throw new ArgumentException("The requested range size exceeds the number of recorded images.");
	  }

	  // The same Is3D flag picks the offline repository below, keeping the method lookup and the
	  // record location in the same dimensionality.
	  var realtimeMethodRepository = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
	  if (!realtimeMethodRepository.Contains(request.MethodId))
	  {
		throw new ArgumentException($"Requested method '{request.MethodId}' has not been found.");
	  }

      var recordRepository = (request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository).CreateRecordRepository(request.MethodId);

      // The folder is derived from the record name inside the method-scoped record repository and
      // created when absent.
      string saveDirPath = recordRepository.GetRecordFolder(request.RecordName);
	  if (!Directory.Exists(saveDirPath))
	  {
		Directory.CreateDirectory(saveDirPath);
	  }

      // A shallow offline method pointing at this folder is saved first, so the record has its
      // method definition before any image arrives.
      var offlineMethod = realtimeMethodRepository.Load(request.MethodId).ToShallowOfflineMethod(saveDirPath);
      recordRepository.Save(offlineMethod);

	  request.ProgressDialog.Min = request.RecordRange.Start;
	  // The dialog's maximum is End minus one. A range of 0 to 40 therefore shows 0 to 39.
	  request.ProgressDialog.Max = request.RecordRange.End - 1;

	  // Each reported index is marshalled by Progress<T> to the context that created it, which
	  // keeps dialog updates off the worker thread.
	  var progress = new Progress<int>(i => request.ProgressDialog.Value = i);

	  // SaveImages gets the token so that it can stop partway; Task.Run only uses it to skip
	  // starting.
	  await Task.Run(() => _app.HighSpeedRecorderGroup.SaveImages(saveDirPath, request.RecordRange, progress, ct)
										  , ct).ConfigureAwait(false);
	}
}
