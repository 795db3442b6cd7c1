/*
 * Base for calibration repositories that keep each calibration as a file and also hold a set of
 * images in ImagesFolder. Moving the repository moves the entity files through the base class and
 * then moves the images separately. Saving and clearing images are passed on to repository
 * extension methods.
 */
using System.IO;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Persistence.Repositories;
using Privenex.Domain.Repositories;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    internal abstract class CalibrationRepository<T> : FileRepository<T>, IImageRepository<T>
        where T : CalibrationBase
    {
        protected CalibrationRepository(string dataFolder, string calibrationsFolderName, string fileExtension) :
            base(dataFolder, calibrationsFolderName, fileExtension)
        {
        }

        public abstract string ImagesFolder { get; }
        
        public override void MoveRepository(string destinationPath)
        {
            // The image list is taken before the base move, so each FileInfo still points at the
            // old location.
            var imageFiles = ImagesFolder.GetRepositoryImagesFileInfos();
            base.MoveRepository(destinationPath);

            foreach (var image in imageFiles)
            {
                // ImagesFolder is read again after the base move, so the images go to whatever
                // folder it reports at that point.
                var newPath = Path.Combine(ImagesFolder, image.Name);
                var newFileInfo = new FileInfo(newPath);

                if (newFileInfo.Directory != null && !newFileInfo.Directory.Exists)
                {
                    newFileInfo.Directory.Create();
                }

                // File.Move throws when the target exists, so any file with the same name is
                // deleted first and the moved image replaces it.
                if (newFileInfo.Exists)
                {
                    newFileInfo.Delete();
                }
                
                File.Move(image.FullName, newPath);
            }
        }

        public void SaveImage<TImage>(IGridView<TImage> image, string imageFileName) where TImage : struct => 
            this.SaveRepositoryImage(image, imageFileName);

        public void ClearImages(string filePrefix) => this.ClearRepositoryImages(filePrefix);
    }
}
