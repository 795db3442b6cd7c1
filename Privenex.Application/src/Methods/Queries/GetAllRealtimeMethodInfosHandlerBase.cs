/*
 * Builds a name-sorted list of file info DTOs for every realtime method in a repository, for
 * derived handlers that supply either the 2D or the 3D repositories. GetAllMethodInfos runs the
 * list building on a thread pool task and sorts the result afterwards. Methods are loaded in
 * parallel, and each one becomes a DTO carrying its file path, calibration write time, device
 * infos, record presence and calibration issues. A method that fails at any step becomes an error
 * DTO, so one bad method does not abort the list. Derived classes supply the calibration write
 * time through the abstract hook.
 */
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using Privenex.Services.Accounts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Methods.Queries
{
	/// <summary>
	/// Provides base functionality for handlers of realtime method info requests.
	/// </summary>
	public abstract class GetAllRealtimeMethodInfosHandlerBase
	{
		private readonly InputDeviceLocator _inputDeviceLocator;
		private readonly OutputDeviceLocator _outputDeviceLocator;
		private readonly IDomainApp _domainApp;
		private readonly ILoginService _loginService;

		private readonly IRealtimeMethodRepository _realtimeMethodRepository;
		private readonly IOfflineMethodRepository _offlineMethodRepository;

		protected GetAllRealtimeMethodInfosHandlerBase(
			InputDeviceLocator inputDeviceLocator,
			OutputDeviceLocator outputDeviceLocator,
			IDomainApp domainApp,
			ILoginService loginService,
			IRealtimeMethodRepository realtimeMethodRepository,
			IOfflineMethodRepository offlineMethodRepository)
		{
			_inputDeviceLocator = inputDeviceLocator;
			_outputDeviceLocator = outputDeviceLocator;
			_domainApp = domainApp;
			_loginService = loginService;

			_realtimeMethodRepository = realtimeMethodRepository;
			_offlineMethodRepository = offlineMethodRepository;
		}

		protected async Task<List<FileInfoDto>> GetAllMethodInfos(GetAllRealtimeMethodInfos request, CancellationToken cancellationToken)
		{
			// The token can only cancel the task before it starts running. Sorting happens after
			// the parallel work because Parallel.ForEach adds entries in no fixed order.
			return (await Task.Run(() => CreateMethodList(request), cancellationToken)
				.ConfigureAwait(false))
				.OrderBy(method => method.Name)
				.ToList();
		}

		private List<FileInfoDto> CreateMethodList(GetAllRealtimeMethodInfos request)
		{
			//it costs time to refresh camera status, but this query IS the thing called upon opening method list from UI
			var cameras = request.QueryCameraStatus
				? _domainApp.AvailableCameras
				: new List<CameraDevice>();

			// The device info DTOs are built once here and shared by every parallel iteration,
			// rather than being rebuilt for each method.
			var assembler = new RealtimeMethodFileInfoAssembler(cameras, _loginService);
			var inputDeviceInfos = RealtimeMethodFileInfoAssembler.CreateInputDeviceInfoDtos(_inputDeviceLocator);
			var outputDeviceInfos = RealtimeMethodFileInfoAssembler.CreateOutputDeviceInfoDtos(_outputDeviceLocator);

			var methodInfos = new List<FileInfoDto>();

			//loading all methods can be lenghty if some are issuey - this should help
			Parallel.ForEach(_realtimeMethodRepository.FindAll(), methodName =>
			{
				try
				{
					var method = _realtimeMethodRepository.Load(methodName);

					// The assembler call below reads the calibration's Issues, so a missing
					// calibration is caught here. Throwing sends the method down the error DTO
					// path.
					if (method.MethodConfig.Calibration is null)
						throw new InvalidOperationException("Logic error - calibration was not assigned to a method on load.");

					//test if record folder contains any records
					var recordsRepo = _offlineMethodRepository.CreateRecordRepository(methodName);

					var filePath = _realtimeMethodRepository.GetEntityFilePath(methodName);
					var calibrationWriteTime = GetCalibrationModificationTime(method.MethodConfig.CalibrationName);
					var hasRecords = recordsRepo.FindAll().Any();
					var realtimeMethodDto = assembler
						.RealtimeMethodToFileInfoDto(method, filePath, calibrationWriteTime, inputDeviceInfos, outputDeviceInfos, hasRecords, method.MethodConfig.Calibration.Issues);

					// List<T> is not thread-safe, so every add from the parallel body is
					// serialised by locking on the list itself.
					lock (methodInfos)
					{
						methodInfos.Add(realtimeMethodDto);
					}
				}
				catch (Exception ex)
				{
					// Any failure for one method yields an error entry with an empty path. It uses
					// the inner exception's message when there is one, so the list still shows
					// every method name.
					var realtimeMethodDto = new ErrorFileInfoDto(
						name: methodName,
						path: "",
						ex.InnerException?.Message ?? ex.Message);
					lock (methodInfos)
					{
						methodInfos.Add(realtimeMethodDto);
					}
				}
			});

			return methodInfos;
		}

		/// <summary>
		/// Gives the last write time of the named calibration, which is passed on to each method's
		/// DTO.
		/// </summary>
		protected abstract DateTime GetCalibrationModificationTime(string calibrationName);
	}
}
