/*
 * Returns camera info DTOs for a stored 2D or 3D method. The method is looked up by id among
 * offline methods first and realtime methods second. It is loaded read-only, and its configuration
 * and image setup are handed to the method assembler for conversion.
 */
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
	public class GetMethodCameraInfoHandler : IQueueableRequestHandler<GetMethodCameraInfo, IList<CameraInfoDto>>
	{
		private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
		private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
		private readonly IOfflineMethodRepository _offlineMethod2dRepository;
		private readonly IOfflineMethodRepository _offlineMethod3dRepository;

		public GetMethodCameraInfoHandler(IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository, IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
		{
			_realtimeMethod2dRepository = realtimeMethod2dRepository;
			_realtimeMethod3dRepository = realtimeMethod3dRepository;
			_offlineMethod2dRepository = offlineMethod2dRepository;
			_offlineMethod3dRepository = offlineMethod3dRepository;
		}

		public Task<IList<CameraInfoDto>> Handle(GetMethodCameraInfo request, System.Threading.CancellationToken cancellationToken)
		{
			// The casts give both branches of each conditional the common
			// IMultipleEntitiesRepository type, so one variable can hold either the 2D or the 3D
			// repository.
			var realtimeMethodRepo = request.Is3D ? _realtimeMethod3dRepository : (IMultipleEntitiesRepository)_realtimeMethod2dRepository;
			var offlineMethodRepo = request.Is3D ? _offlineMethod3dRepository : (IMultipleEntitiesRepository)_offlineMethod2dRepository;
			// An id stored in both repositories resolves to the offline method. If neither holds
			// it, the realtime repository is used and the load call decides the outcome.
			var repo = offlineMethodRepo.Contains(request.MethodId) ? offlineMethodRepo : realtimeMethodRepo;
			var method = repo.LoadMethodAsReadOnly(request.MethodId);
			return Task.FromResult<IList<CameraInfoDto>>(MethodAssembler.MethodConfigToCameraInfoDtos(method.MethodConfig, method.ImageSetup));
		}
	}
}
