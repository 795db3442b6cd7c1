/*
 * Provides shared persistence for realtime methods. It resolves each method's named calibration
 * through an injected calibration repository and exposes the entity folder as an image store. It
 * also extends removal and repository moves to cover per-method data folders and image files.
 * Derived classes fix the concrete and interface calibration types through the generic parameters
 * and supply the serializer. GetMethodDataFolder is virtual, so Remove deletes whichever folder
 * the derived class maps a method name to.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Privenex.Domain.Repositories;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;

using Privenex.Domain.Persistence.Methods;

using GalriNor.Types.Grid;

using Utils.Common;
using Utils.Logger;

using WpfCanvas.ProbeServices;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    /// <summary>
    /// Realtime method repository.
    /// </summary>
    internal abstract class RealtimeMethodRepository<TCalibration, TCalibrationInterface> : MethodRepository<RealtimeMethod>, IImageRepository<RealtimeMethod>
            where TCalibration : CalibrationBase, TCalibrationInterface
            where TCalibrationInterface : class, ICalibration
    {
        /// <summary>
        /// Source of calibrations, looked up by the calibration name stored in each method config.
        /// </summary>
        private readonly IRepository<TCalibration> _calibrationRepository;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RealtimeMethodRepository{TCalibration,TCalibrationInterface}"/> class.
        /// </summary>
        /// <param name="dataFolder">The data folder.</param>
        /// <param name="methodFolderName">The method folder name.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="calibrationRepository">The calibration repository.</param>
        /// <param name="settingsRepository">The settings repository.</param>
        /// <param name="layoutServices">The layout services.</param>
        protected RealtimeMethodRepository(string dataFolder, string methodFolderName, string fileExtension, XmlFileSerializer xmlFileSerializer, IRepository<TCalibration> calibrationRepository, ISettingsRepository<GlobalTrackingSettings> settingsRepository, IProbeLayoutService[] layoutServices)
            : base(dataFolder, methodFolderName, fileExtension, xmlFileSerializer, settingsRepository, layoutServices)
        {
            _calibrationRepository = calibrationRepository;
        }

        #endregion

        protected override ICalibration LoadCalibration(RealtimeMethod method)
        {
            // The config must be a MethodConfig over the calibration interface type. Any other
            // config type, or a null config, makes the as-cast yield null and leads to
            // NotSupportedException.
            var config = method.MethodConfig as MethodConfig<TCalibrationInterface>;
            if (config == null)
            {
                throw new NotSupportedException("Unexpected MethodConfig type.");
            }

            var loadedCalibration = _calibrationRepository.Load(config.CalibrationName);

            // The loaded calibration is written into the config as well as returned, so the method
            // object carries the same instance the caller receives.
            config.Calibration = loadedCalibration;

            return loadedCalibration;
        }

        /// <summary>
        /// Images live directly in the method entity folder rather than in a separate folder.
        /// </summary>
        public string ImagesFolder => EntityFolder;

        public void SaveImage<TImage>(IGridView<TImage> image, string imageFileName)
            where TImage : struct
        {
            this.SaveRepositoryImage(image, imageFileName);
        }

        public void ClearImages(string filePrefix) => this.ClearRepositoryImages(filePrefix);

        public override void Remove(string name)
        {
            // The method entry is removed by the base first. The data folder is deleted
            // recursively only if it exists, so a method that never got a data folder is removed
            // without error.
            base.Remove(name);

            var methodDataFolder = GetMethodDataFolder(name);
            if (Directory.Exists(methodDataFolder))
            {
                Directory.Delete(methodDataFolder, true);
            }
        }

        public override void MoveRepository(string destinationPath)
        {
            // Image files are listed before the base move so their old full paths are still known.
            // After the move, each file is moved into ImagesFolder as read at that point.
            var legacyImageFileInfos = ImageRepositoryExtensions.GetRepositoryImagesFileInfos(ImagesFolder);
            base.MoveRepository(destinationPath);

            foreach (var legacyImageFileInfo in legacyImageFileInfos)
            {
                var newImagePath = Path.Combine(ImagesFolder, legacyImageFileInfo.Name);
                var imageFileInfo = new FileInfo(newImagePath);
                // Creates the target directory when it is missing. A null Directory makes the
                // comparison false and skips creation.
                if (imageFileInfo.Directory?.Exists == false)
                {
                    imageFileInfo.Directory.Create();
                }
                // An existing file with the same name at the target is deleted first, because
                // File.Move does not overwrite.
                if (imageFileInfo.Exists)
                {
                    imageFileInfo.Delete();
                }
                File.Move(legacyImageFileInfo.FullName, newImagePath);
            }
        }
    }
}
