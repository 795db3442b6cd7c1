/*
 * Base repository for realtime methods. Method files go in a "Method" folder, and images live
 * directly in that same entity folder. Removing a method also deletes its method data folder.
 * Moving the repository first lists the image files in the old folder, lets the base class move
 * the entities, and then moves each image into the new folder.
 */
using System.Collections.Generic;
using System.IO;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using GalriNor.Types.Grid;
using WpfCanvas.ProbeServices;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    /// <summary>
    ///     Abstract repository for the <see cref="RealtimeMethod" />.
    ///     See <see cref="IRealtimeMethodRepository" /> and <see cref="IRealtimeMethod3dRepository" /> for the concrete
    ///     repository implementations.
    /// </summary>
    /// <typeparam name="TCalibration">File implementation of calibration.</typeparam>
    /// <typeparam name="TCalibrationInterface">Calibration interface.</typeparam>
    internal abstract class RealtimeMethodRepositoryBase<TCalibration, TCalibrationInterface> :
        MethodRepositoryBase<RealtimeMethod, TCalibration, TCalibrationInterface>,
        IImageRepository<RealtimeMethod>
        where TCalibration : CalibrationBase, TCalibrationInterface
        where TCalibrationInterface : class, ICalibration
    {
        /// <summary>
        /// Passed to the base class as the entity folder name, which is also where images are
        /// stored.
        /// </summary>
        private const string MethodFolderName = "Method";

        protected RealtimeMethodRepositoryBase(string dataFolder, string fileExtension,
            IRepository<TCalibration> calibrationRepository, ISettingsRepository<GlobalTrackingSettings> settingsRepository,
            IProbeLayoutService[] layoutServices) : base(dataFolder, MethodFolderName, fileExtension, calibrationRepository, settingsRepository, layoutServices)
        {
        }

        /// <summary>
        /// Reads EntityFolder on every access, so after the base move it already points at the
        /// destination folder.
        /// </summary>
        public string ImagesFolder => EntityFolder;

        public void SaveImage<TI>(IGridView<TI> image, string imageFileName) where TI : struct
        {
            this.SaveRepositoryImage(image, imageFileName);
        }

        public void ClearImages(string filePrefix)
        {
            this.ClearRepositoryImages(filePrefix);
        }

        /// <summary>
        /// The base removal runs first, and the data folder is then deleted recursively. A missing
        /// data folder is not an error.
        /// </summary>
        public override void Remove(string name)
        {
            base.Remove(name);

            var methodDataPath = GetMethodDataFolder(name);
            if (Directory.Exists(methodDataPath))
            {
                Directory.Delete(methodDataPath, true);
            }
        }

        public override void MoveRepository(string destinationPath)
        {
            // Gathered image files, because creating 'FileInfo' for parent directory changes dateModified property
            var fileInfos = ImageRepositoryExtensions.GetRepositoryImagesFileInfos(ImagesFolder);

            // After this call, ImagesFolder resolves to the destination, and the file infos
            // collected above still point at the source files.
            base.MoveRepository(destinationPath);

            // Move images
            foreach (var fileInfo in fileInfos)
            {
                var dstImageFile = Path.Combine(ImagesFolder, fileInfo.Name);
                var dstFileInfo = new FileInfo(dstImageFile);
                // Creates the destination folder if the base move has not already created it.
                if (dstFileInfo.Directory != null && !dstFileInfo.Directory.Exists)
                {
                    dstFileInfo.Directory.Create();
                }

                // An existing image with the same name is deleted first, because File.Move throws
                // if the destination file exists.
                if (dstFileInfo.Exists)
                {
                    dstFileInfo.Delete();
                }

                File.Move(fileInfo.FullName, dstImageFile);
            }
        }
    }
}
