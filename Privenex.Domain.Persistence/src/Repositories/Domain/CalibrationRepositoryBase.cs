/*
 * Gives calibration repositories file storage for calibration entities in a fixed "Calibrations"
 * subfolder of the data folder, plus a separate folder of images that derived classes name through
 * ImagesFolder. Saving and clearing images is handed to the repository image extension methods.
 * Moving the repository moves the entity files first, then carries the images across.
 */
using GalriNor.Types.Grid;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using System.IO;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
	internal abstract class CalibrationRepositoryBase<T> : FileRepositoryBase<T>, IImageRepository<T>
		where T : CalibrationBase
	{
		public abstract string ImagesFolder { get; }

		private const string CalibrationsFolderName = "Calibrations";

		protected CalibrationRepositoryBase(string dataFolder, string fileExtension)
			: base(dataFolder, CalibrationsFolderName, fileExtension)
		{ }

		public override void MoveRepository(string destinationPath)
		{
			// The image list is captured before the base move, which re-points the repository;
			// ImagesFolder is read again afterwards for each file and decides where that image
			// ends up.
			var srcCalibrationImages = ImageRepositoryExtensions.GetRepositoryImagesFileInfos(ImagesFolder);

			base.MoveRepository(destinationPath);

			foreach (var calibrationImage in srcCalibrationImages)
			{
				var curCalibImgPath = Path.Combine(ImagesFolder, calibrationImage.Name);

				var curCalibImgFileInfo = new FileInfo(curCalibImgPath);
				// Creates the destination folder if needed, and deletes any file already at the
				// target, because File.Move without overwrite throws when the destination exists.
				if (curCalibImgFileInfo.Directory != null && !curCalibImgFileInfo.Directory.Exists)
					curCalibImgFileInfo.Directory.Create();
				if (curCalibImgFileInfo.Exists)
					curCalibImgFileInfo.Delete();

				File.Move(calibrationImage.FullName, curCalibImgPath);
			}
		}

		#region IImageRepository:

		public void SaveImage<TI>(IGridView<TI> image, string imageFileName)
			where TI : struct
		{
			this.SaveRepositoryImage(image, imageFileName);
		}

		public void ClearImages(string filePrefix)
		{
			this.ClearRepositoryImages(filePrefix);
		}

		#endregion
	}
}
