/*
 * Keeps camera models as files in a CameraModels folder under the data folder, with grid images in
 * a GridImages subfolder. Reading and writing a model go through the injected serialization
 * service: Load and SaveImpl map the name to a file path and call it. ImportFromDirectoryPath
 * copies matching model files from another folder into the entity folder. Saving and clearing
 * images delegate to ImageRepositoryExtensions. MoveRepository moves the image files after the
 * base class has moved the model files.
 */
namespace Privenex.Domain.Persistence.Repositories.Domain
{
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System;
    using Privenex.Domain.Calibrations;
    using Privenex.Domain.Common;
    using Privenex.Domain.Repositories;
    using Privenex.Domain.Repositories.Services;
    using GalriNor.Types.Grid;

    public class CameraModelRepository : FileRepository<CameraModelEntity>, ICameraModelRepository
    {
        private const string Folder = "CameraModels";
        private const string GridImagesFolder = "GridImages";

        /// <summary>
        /// The serialization service owns the model file format; this class only decides the file
        /// paths.
        /// </summary>
        private readonly ICameraModelSerializationService _modelSerializer;
        
        public CameraModelRepository(IAppFilePaths appFilePaths, ICameraModelSerializationService modelSerializer)
            : base(appFilePaths.DataFolder, Folder, appFilePaths.CameraModelFileExtension)
        {
            _modelSerializer = modelSerializer;
        }

        // Computed from the entity folder on each access, so the images path stays under the
        // camera model folder.
        public string ImagesFolder => Path.Combine(EntityFolder, GridImagesFolder);

        public override CameraModelEntity Load(string name)
        {
            string filePath = GetEntityFilePath(name);
            return _modelSerializer.FromFile(filePath);
        }

        /// <summary>
        /// Copies raw files without deserializing them, so an imported file is only checked when it
        /// is later loaded.
        /// </summary>
        public async Task ImportFromDirectoryPath(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                // A missing source folder is an error, while a folder with no matching files is
                // not.
                throw new DirectoryNotFoundException($"The directory '{directoryPath}' does not exist.");
            }

            // Only files in the top level of the source folder that match the repository's own
            // search pattern are taken, and the list is fixed before any copying starts.
            var files = Directory.EnumerateFiles(directoryPath, EntitySearchPattern).ToArray();
            if (!files.Any())
            {
                return;
            }

            // The entity folder is created only when there is at least one file to copy, because
            // the destination FileStream cannot create missing folders.
            EnsureEntityFolderExists();

            foreach (var sourceFilePath in files)
            {
                // Get the file name without the extension, then append the repository extension.
                string fileName = Path.GetFileNameWithoutExtension(sourceFilePath);
                // The destination keeps the source file's base name, so importing "Cam1" with any
                // matching extension gives the repository entity "Cam1".
                string destFilePath = GetEntityFilePath(fileName);

                // FileMode.Create overwrites an existing model with the same name. Both streams
                // are opened with useAsync so the copy below runs as asynchronous I/O.
                using (var sourceStream = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 4096, useAsync: true))
                using (var destinationStream = new FileStream(destFilePath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 4096, useAsync: true))
                {
                    // The continuation does not need the caller's synchronization context, so it
                    // is not captured.
                    await sourceStream.CopyToAsync(destinationStream).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
        }

        protected override void SaveImpl(string name, CameraModelEntity entity)
        {
            string filePath = GetEntityFilePath(name);
            _modelSerializer.ToFile(entity, filePath);
        }

        public void SaveImage<TImage>(IGridView<TImage> image, string imageFileName) where TImage : struct
        {
            // The extension method creates the images folder if it is missing, then writes the
            // image under imageFileName.
            this.SaveRepositoryImage(image, imageFileName);
        }

        public void ClearImages(string filePrefix)
        {
            // Deletes every image file in the images folder whose name starts with filePrefix.
            this.ClearRepositoryImages(filePrefix);
        }

        public override void MoveRepository(string destinationPath)
        {
            // The images are listed before the base move, after which ImagesFolder points to the
            // destination.
            var imageFileInfos = ImageRepositoryExtensions.GetRepositoryImagesFileInfos(ImagesFolder);
            base.MoveRepository(destinationPath);

            foreach (var imageFileInfo in imageFileInfos)
            {
                // ImagesFolder is read again here, after the move, so each target path is built in
                // the new images folder while the source paths in imageFileInfos still point to
                // the old one.
                var newImageFileInfo = new FileInfo(Path.Combine(ImagesFolder, imageFileInfo.Name));
                // The images folder under the new entity folder may not exist yet, so it is
                // created before the first move.
                if (newImageFileInfo.Directory?.Exists == false)
                    newImageFileInfo.Directory.Create();
                // An existing image is deleted first, because File.Move fails if the target exists.
                if (newImageFileInfo.Exists)
                    newImageFileInfo.Delete();
                File.Move(imageFileInfo.FullName, newImageFileInfo.FullName);
            }
        }
    }
}
