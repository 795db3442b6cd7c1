/*
 * Serves image sets from one folder per camera, where the file at the same sorted position in each
 * folder forms one set. The constructor validates the arguments and lists the files once. GetNext
 * loads one file per camera in parallel and then advances a single shared index. HasNext stops at
 * the end of the shortest folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Dtos;
using GalriNor.Common.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Calibration.Services
{
	internal class GridImagesFolderProvider : IGridImagesProvider
	{
		/// <summary>
		/// Sorted file paths, indexed first by camera and then by _imageIndex.
		/// </summary>
		private readonly IReadOnlyList<string>[] _imageFilePathsPerCamera;
		private int _imageIndex;

		public GridImagesFolderProvider(IReadOnlyList<string> imageFolders, IReadOnlyList<ImageMaskDto> imageMasks)
		{
			if (imageFolders.Count != imageMasks.Count)
				throw new ArgumentException("imageFolders.Length != imageMasks.Length");
			if (imageFolders.Count == 0)
				throw new ArgumentException("At least one image folder is required.");
			// Compares each mask's NumberOfOccurrences with that of the first mask.
			if (imageMasks.Any(mask => imageMasks[0].NumberOfOccurrences != mask.NumberOfOccurrences))
				throw new ArgumentException("Having a different file count in the image folders is not allowed.");
			CameraCount = imageFolders.Count;

			_imageFilePathsPerCamera = new IReadOnlyList<string>[CameraCount];
			for (int i = 0; i < CameraCount; i++)
			{
				var files = Directory.EnumerateFiles(imageFolders[i], imageMasks[i].ImageMask).ToArray();
				if (files.Length == 0)
					throw new ArgumentException($"No images found in '{imageFolders[i]}'.");
				// Sorting lines up files across folders by name, since EnumerateFiles returns them
				// in no guaranteed order.
				Array.Sort(files);
				_imageFilePathsPerCamera[i] = files;
			}
		}

		public int CameraCount { get; }
		/// <summary>
		/// Based on the smallest file count among the cameras' folders.
		/// </summary>
		public bool HasNext => _imageIndex < _imageFilePathsPerCamera.Min(paths => paths.Count);

		public DisposableList<CameraImageB>? GetNext()
		{
			if (!HasNext) return null;
			// The list is pre-filled with one default entry per camera, so each parallel iteration
			// can write to its own index.
			var answer = new DisposableList<CameraImageB>(Enumerable.Repeat<CameraImageB>(default, CameraCount));
			Parallel.For(0, CameraCount, i =>
			{
				using ImageB image = ImageBFactoryCv.FromFile(_imageFilePathsPerCamera[i][_imageIndex]);
				answer[i] = new CameraImageB(i, image);
            });
			// The index advances only after every camera's image has loaded.
			_imageIndex++;
			return answer;
		}
	}
}
