/*
 * Returns the camera setup of a stored 2D or 3D realtime method as a DTO. The request's Is3D flag
 * picks the repository, and the method id must exist in it. The loaded method's camera setup is
 * then mapped field by field by the static GetCameraSetupDto.
 */
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using Privenex.Application.Methods.Dtos;
using System;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
	public class GetMethodCameraSetupHandler : IQueueableRequestHandler<GetMethodCameraSetup, MethodCameraSetupDto>
	{
		private readonly IRealtimeMethodRepository _method2dRepository;
		private readonly IRealtimeMethodRepository _method3dRepository;

		public GetMethodCameraSetupHandler(IRealtimeMethod2dRepository method2dRepository,
			IRealtimeMethod3dRepository method3dRepository)
		{
			_method2dRepository = method2dRepository;
			_method3dRepository = method3dRepository;
		}

		public Task<MethodCameraSetupDto> Handle(GetMethodCameraSetup request, System.Threading.CancellationToken cancellationToken)
		{
			var repository = request.Is3D ? _method3dRepository : _method2dRepository;

			// Checking first turns an unknown id into an InvalidOperationException that names the
			// id, before any load is attempted.
			if (!repository.Contains(request.MethodId))
				throw new InvalidOperationException($"Requested method '{request.MethodId}' has not been found.");

			var method = repository.Load(request.MethodId);
			return Task.FromResult(GetCameraSetupDto(method.CameraSetup));
		}

		/// <summary>
		/// This is public and static, so a camera setup can be mapped without a handler instance.
		/// Every field is copied across as is, except the image rotation, which goes through the
		/// method assembler's DTO conversion.
		/// </summary>
		public static MethodCameraSetupDto GetCameraSetupDto(CameraSetup camSetup)
		{
			return new MethodCameraSetupDto
			{
				ShutterMs = camSetup.ShutterMs,
				Fps = camSetup.Fps,
				Gain = camSetup.Gain,
				AoIs = camSetup.AoIs,
				IsSynchronizationActive = camSetup.IsSynchronizationActive,
				IsAutoShutterEnabled = camSetup.IsAutoShutterEnabled,
				IsAntiAliasingEnabled = camSetup.IsAntiAliasingEnabled,
				CameraRotation = MethodAssembler.CameraRotationToDto(camSetup.ImageRotation),
				IsAlignmentGridVisible = camSetup.IsAlignmentGridVisible,
				AlignmentGrids = camSetup.AlignmentGrids,
				IsCoordinateSystemShown = camSetup.IsCoordinateSystemShown,
				AreSecondaryCamerasShown = camSetup.AreSecondaryCamerasShown,
				ArePointsMappedToFirstCamera = camSetup.ArePointsMappedToFirstCamera,
				LineWidthMultiplier = camSetup.LineWidthMultiplier,
			};
		}
	}
}
