/*
 * Previews the image files in a chosen folder that match the detected image mask for a camera and
 * checks the images against that camera's maximum resolution. After each mask refresh, up to 25
 * matching file names are collected and sorted by the chosen order. A "..." entry is appended when
 * the mask reports more matches than are shown. Changing the sort order re-sorts the existing
 * preview in place. The area-of-interest offsets are reset by every refresh and bounded so the
 * image fits inside the sensor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Camera.ViewModels;
using GalriNor.Types.Geometry;
using MediatR;
using PropertyChanged;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels
{
	public class AddRecordCameraInfoVm : ImageFolderSelectionControlViewModel
	{
        private FileSortOrder _fileSortOrder;
        private const int FileCountToPreview = 25;

		public AddRecordCameraInfoVm(IDialogService dialogService, IMediator mediator, CameraInfoDto cameraInfoDto, FileSortOrder fileSortOrder)
            : base(mediator, dialogService)
        {
            CameraInfoDto = cameraInfoDto ?? throw new ArgumentNullException(nameof(cameraInfoDto));
            FileSortOrder = fileSortOrder;
        }

        public CameraInfoDto CameraInfoDto { get; }

        public IReadOnlyCollection<string> FilesPreview { get; private set; }

        /// <summary>
        /// This is false when there is no mask as well as when the mask matched nothing.
        /// </summary>
        public bool ImageFound => ImageMaskDto?.NumberOfOccurrences > 0;

        public override Size2I ImageResolution => base.ImageResolution;

        public bool ResolutionMismatchDetected => ImageFound && CameraInfoDto.MaxResolutionPx != ImageResolution;

        public int AoiTop { get; set; }

        public int AoiLeft { get; set; }

        /// <summary>
        /// For example, a camera 2048 pixels high with 1024-pixel images allows an offset of up to
        /// 1024. Images taller than the sensor allow 0.
        /// </summary>
        public int AoiTopMax => Math.Max(CameraInfoDto.MaxResolutionPx.Height - ImageResolution.Height, 0);

        public int AoiLeftMax => Math.Max(CameraInfoDto.MaxResolutionPx.Width - ImageResolution.Width, 0);

        /// <summary>
        /// DependsOn makes the weaver raise a change for FileSortOrder whenever ImageMaskDto
        /// changes.
        /// </summary>
        [DependsOn(nameof(ImageMaskDto))]
        public FileSortOrder FileSortOrder
        {
            get => _fileSortOrder;

            set
            {
                if (_fileSortOrder == value)
                    return;

                _fileSortOrder = value;
                OnPropertyChanged();

                // Before the first refresh there is no preview to re-sort.
                if (FilesPreview != null)
                {
                    ReorderFilePreviews(FilesPreview);
                }
            }
        }

		protected override async Task RefreshImageMaskAsync()
		{
		    // The base refresh runs first so that ImageFolder and ImageMaskDto reflect the current
		    // folder.
		    await base.RefreshImageMaskAsync();
			if (ImageFolder != null && ImageMaskDto != null)
			{
			    var sortedFiles = new List<string>();

			    // Collection stops at 25 matches in enumeration order, so the sorting step orders
			    // only these files, not the whole folder.
			    foreach (string filePath in Directory.EnumerateFiles(ImageFolder))
			    {
			        string extentionWitDot = Path.GetExtension(filePath).ToLower();
			        // The extension is lowercased before it is compared with the end of the mask.
			        if (ImageMaskDto.ImageMask.EndsWith(extentionWitDot))
			        {
			            sortedFiles.Add(Path.GetFileName(filePath));
			            if (sortedFiles.Count >= FileCountToPreview)
			                break;
			        }
			    }
			    

                ReorderFilePreviews(sortedFiles);
			}
			else
			{
			    FilesPreview = null;
			}

			AoiLeft = 0;
			AoiTop = 0;
		}

        private void ReorderFilePreviews(IReadOnlyCollection<string> files)
        {
            List<string> filesToPreview = files.ToList();
            // A "..." marker left from a previous ordering is removed so it is not sorted as a
            // file name and added twice.
            if (filesToPreview.Count > 0 && filesToPreview[filesToPreview.Count - 1] == "...")
            {
                filesToPreview.RemoveAt(filesToPreview.Count - 1);
            }

            filesToPreview = SortFilesPreview(filesToPreview, FileSortOrder).ToList();
            // For example, with 40 occurrences and 25 files previewed, "..." is appended.
            if (ImageMaskDto?.NumberOfOccurrences > filesToPreview.Count)
            {
                filesToPreview.Add("...");
            }

            FilesPreview = filesToPreview;
        }

        /// <summary>
        /// An undefined sort order throws.
        /// </summary>
        private static IEnumerable<string> SortFilesPreview(IEnumerable<string> filesPreview, FileSortOrder sortOrder) =>
            sortOrder switch
            {
                FileSortOrder.Standard => filesPreview.OrderBy(f => f),
                FileSortOrder.Natural => filesPreview.OrderByPrivenexNumeric(),
                _ => throw new ArgumentOutOfRangeException(),
            };

        /// <summary>
        /// Returns true when the offset plus the image size goes beyond the sensor on either axis.
        /// For example, 1024 + 1100 &gt; 2048 in width.
        /// </summary>
        public bool IsAoiOutsideMaxResolution() =>
            ImageResolution.Width + AoiLeft > CameraInfoDto.MaxResolutionPx.Width ||
            ImageResolution.Height + AoiTop > CameraInfoDto.MaxResolutionPx.Height;
    }
}
