/*
 * Handles the 2D realtime method list query by giving the shared base class the 2D method
 * repositories plus a 2D calibration repository. Handle passes the request straight to the base's
 * GetAllMethodInfos, which loads and sorts the method DTOs. While building each DTO, the base
 * calls back into GetCalibrationModificationTime to learn when that method's calibration was last
 * written.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using Privenex.Services.Accounts;
using System;
using Privenex.Application.Requests.Methods.Queries;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
	/// <summary>
	/// Provides functionality for getting realtime method info DTOs.
	/// </summary>
	public class GetAllRealtimeMethodInfos2DHandler : GetAllRealtimeMethodInfosHandlerBase, IQueueableRequestHandler<GetAllRealtimeMethodInfos2D, System.Collections.Generic.List<Privenex.Application.Requests.Common.Dtos.FileInfoDto>>
	{
		private readonly IRepository<Calibration2D> _calibrationRepository;

		public GetAllRealtimeMethodInfos2DHandler(
			InputDeviceLocator inputDeviceLocator,
			OutputDeviceLocator outputDeviceLocator,
			IDomainApp domainApp,
			ILoginService loginService,
			IRealtimeMethod2dRepository realtimeMethodRepository,
			IOfflineMethod2dRepository offlineMethodRepository,
			IRepository<Calibration2D> calibrationRepository) :
			base(inputDeviceLocator, outputDeviceLocator, domainApp, loginService, realtimeMethodRepository, offlineMethodRepository)
		{
			_calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
		}

		public async System.Threading.Tasks.Task<System.Collections.Generic.List<Privenex.Application.Requests.Common.Dtos.FileInfoDto>> Handle(GetAllRealtimeMethodInfos2D request, System.Threading.CancellationToken cancellationToken)
		{
			return await GetAllMethodInfos(request, cancellationToken);
		}

		/// <summary>
		/// Reads the last write time of the named 2D calibration from its repository. The base
		/// passes the calibration name stored in each loaded method's configuration.
		/// </summary>
		protected override DateTime GetCalibrationModificationTime(string calibrationName)
		{
			return _calibrationRepository.GetEntityLastWriteTime(calibrationName);
		}
	}
}
