/*
 * Creates grid image providers either from live cameras through the application's camera manager
 * or from image folders on disk.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Dtos;

namespace Privenex.Application.Calibration.Services
{
	internal class GridImagesProviderFactory:IGridImagesProviderFactory
	{
		private readonly Privenex.Domain.Common.IDomainApp _app;

		public GridImagesProviderFactory(Privenex.Domain.Common.IDomainApp app)
		{
			_app = app ?? throw new System.ArgumentNullException(nameof(app));
		}

		/// <summary>Live images of the cameras of cameraInfo; the cameras must be active.</summary>
		public IGridImagesProvider Create(Requests.Calibration.Dtos.ICameraInfo cameraInfo)
		{
			// The camera manager is read at call time, so this throws if cameras are not active
			// when Create is called, even though construction succeeded.
			var cameraManager = _app.CameraManager ?? throw new System.InvalidOperationException("Cameras manager must be active.");
			return new GridImagesCameraProvider(cameraManager, cameraInfo);
		}

		public IGridImagesProvider Create(IReadOnlyList<string> imageFolders, IReadOnlyList<ImageMaskDto> imageMasks)
		{
			return new GridImagesFolderProvider(imageFolders, imageMasks);
		}
	}
}
