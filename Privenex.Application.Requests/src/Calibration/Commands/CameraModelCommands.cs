using System;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	/// <summary>
	/// Deletes a stored camera model.
	/// </summary>
	public class DeleteCameraModelFile : IRequest
	{
		public DeleteCameraModelFile(string cameraModelName)
		{
			CameraModelName = cameraModelName ?? throw new ArgumentNullException(nameof(cameraModelName));
		}

		public string CameraModelName { get; }
	}

	/// <summary>
	/// Imports a camera model file into the camera model repository.
	/// </summary>
	public class ImportCameraModel : IRequest<ImportCameraModelResultDto>
	{
		public ImportCameraModel(string filePath)
		{
			FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
		}

		public string FilePath { get; }
	}

	/// <summary>
	/// Prepares the camera model repository at program start.
	/// </summary>
	public class InitializeCameraModelRepository : IRequest
	{
	}

	/// <summary>
	/// Renames a stored camera model.
	/// </summary>
	public class RenameCameraModel : IRequest
	{
		public RenameCameraModel(string cameraModelId, string newCameraModelId)
		{
			CameraModelId = cameraModelId ?? throw new ArgumentNullException(nameof(cameraModelId));
			NewCameraModelId = newCameraModelId ?? throw new ArgumentNullException(nameof(newCameraModelId));
		}

		public string CameraModelId { get; }

		public string NewCameraModelId { get; }
	}

	/// <summary>
	/// Stores a computed camera model under a name.
	/// </summary>
	public class SaveComputedCameraModel : IRequest
	{
		public SaveComputedCameraModel(string cameraModelName, IComputedCameraModel cameraModel)
		{
			CameraModelName = cameraModelName ?? throw new ArgumentNullException(nameof(cameraModelName));
			CameraModel = cameraModel ?? throw new ArgumentNullException(nameof(cameraModel));
		}

		public string CameraModelName { get; }

		public IComputedCameraModel CameraModel { get; }
	}
}
