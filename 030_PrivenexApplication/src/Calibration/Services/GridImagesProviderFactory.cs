using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Dtos;

namespace Privenex.Application.Calibration.Services
{
	/// <summary>
	/// Creates folder-based grid image providers; constructor validation errors surface from
	/// Create.
	/// </summary>
	internal class GridImagesProviderFactory:IGridImagesProviderFactory
	{

		public IGridImagesProvider Create(IReadOnlyList<string> imageFolders, IReadOnlyList<ImageMaskDto> imageMasks)
		{
			return new GridImagesFolderProvider(imageFolders, imageMasks);
		}
	}
}
