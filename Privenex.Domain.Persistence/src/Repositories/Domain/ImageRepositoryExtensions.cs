/*
 * Provides shared image-file helpers for any repository that exposes an ImagesFolder: saving a
 * grid image into it, deleting images by file-name prefix, and listing the files whose extension
 * counts as an image type. CameraModelRepository uses all three, and it calls the listing helper
 * directly on a folder path during MoveRepository.
 */
namespace Privenex.Domain.Persistence.Repositories.Domain
{
    using Privenex.Domain.Common;
    using Privenex.Domain.Repositories;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using GalriNor.Common.Types;
    using GalriNor.Types.Grid;

    public static class ImageRepositoryExtensions
    {
        public static void SaveRepositoryImage<TRep, TImg>(this IImageRepository<TRep> repository, 
            IGridView<TImg> image, string imageFileName)
            where TRep : class, ISerializableEntity 
            where TImg : struct
        {
            if (repository is null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            if (image is null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            if (imageFileName is null)
            {
                throw new ArgumentNullException(nameof(imageFileName));
            }

            // The images folder is created on first use, so repositories do not have to create it
            // ahead of time.
            if (!Directory.Exists(repository.ImagesFolder))
            {
                Directory.CreateDirectory(repository.ImagesFolder);
            }

            string fullPath = Path.Combine(repository.ImagesFolder, imageFileName);

            // The image is written to the combined path. The file format is left to the image's
            // ToFile method.
            image.ToFile(fullPath);
        }

        public static void ClearRepositoryImages<T>(this IImageRepository<T> repository, string filePrefix)
            where T : class, ISerializableEntity
        {
            if (repository is null)
            {
                throw new ArgumentNullException(nameof(repository));
            }
            
            // Files are matched by name with StartsWith, so an empty prefix matches, and deletes,
            // every image in the folder. Files that are not image types are never touched.
            foreach (var fileInfo in GetRepositoryImagesFileInfos(repository.ImagesFolder).Where(item => item.Name.StartsWith(filePrefix)))
            {
                fileInfo.Delete();
            }
        }

        /// <summary>
        /// This is an extension on the folder path string. When the folder does not exist it
        /// returns an empty list instead of throwing.
        /// </summary>
        public static IEnumerable<FileInfo> GetRepositoryImagesFileInfos(this string imageFolder)
        {
            var di = new DirectoryInfo(imageFolder);
            if (!di.Exists)
            {
                return new List<FileInfo>();
            }
            
            var imageFiles = new List<FileInfo>();
            foreach (var fileInfo in di.EnumerateFiles())
            {
                // A file counts as an image when its extension, including the dot, occurs as a
                // substring of any of the image factory's file masks.
                if (ImageBFactoryCv.ImageFileMasks.Any(mask => mask.Contains(fileInfo.Extension)))
                {
                    imageFiles.Add(fileInfo);
                }
            }

            return imageFiles;
        }
    }
}
