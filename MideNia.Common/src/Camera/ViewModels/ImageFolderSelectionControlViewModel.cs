/*
 * Lets the user pick a folder of images and summarizes it. Setting ImageFolder starts a refresh
 * that asks the mediator which file mask the folder's images share, then loads the total size of
 * matching files and the first matching image. A version counter makes sure only the newest
 * refresh writes its results. The display properties ImageFolderShort and ImageInfo are derived
 * from the folder, the detected mask and the total size. Image resolution and the refresh itself
 * are virtual so a derived class can change them.
 */
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Methods.Queries;
using MideNia.Common.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Common.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Wpf;
using MediatR;
using Microsoft.Win32;
using Nito.Mvvm;
using PropertyChanged;
using Prism.Commands;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;


namespace MideNia.Common.Camera.ViewModels
{
    public class ImageFolderSelectionControlViewModel : INotifyPropertyChanged
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ImageFolderSelectionControlViewModel));

        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private string? _imageFolder;
        /// <summary>
        /// Incremented at the start of every refresh and compared after each await, so results from
        /// a superseded folder selection are dropped.
        /// </summary>
        private int _refreshVersion;

        public ImageFolderSelectionControlViewModel(IMediator mediator, IDialogService dialogService)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            BrowseImageFolderCommand = new DelegateCommand(BrowseImageFolder);
        }

        public string? ImageFolder
        {
            get => _imageFolder;
            set
            {
                // Unlike the file selector, there is no equality check, so assigning the same
                // folder runs the refresh again.
                _imageFolder = value;

                // Failures in the refresh are logged with the given message instead of being
                // awaited here.
                _ = NotifyTask.Create(RefreshImageMaskAsync).WithLogger(Log, Strings.RetrieveImageMaskFailed);
            }
        }


        public string? ImageFolderShort
        {
            get
            {
                if (ImageFolder == null)
                    return null;
                // Splits on backslash only, so a path with forward slashes is not shortened.
                var splits = ImageFolder.Split('\\');
                if (splits.Length <= 2)
                    return ImageFolder;
                // Keeps the last two segments, so "C:\data\run1\images" becomes
                // "...\run1\images\", while "C:\data" has two segments and is returned unchanged.
                return @"...\" + splits[^2] + @"\" + splits[^1] + @"\";
            }
        }

        public ICommand BrowseImageFolderCommand { get; }

        public virtual Size2I ImageResolution { get; protected set; } = Size2I.Zero;
        public WriteableBitmap? Image { get; private set; }
        public ImageMaskDto? ImageMaskDto { get; private set; }
        public float TotalImageSizeMb { get; private set; }

        public string ImageInfo
        {
            get
            {
                // Checks for no folder before checking for no mask, so an unselected folder shows
                // nothing rather than the "no image found" text.
                if (string.IsNullOrEmpty(ImageFolder))
                    return string.Empty;

                if (ImageMaskDto == null)
                    return Strings.NoImageFound;

                // With 120 matches of "*.png" totalling 512.4 MB this reads "120 <Images> (*.png,
                // 512 MB)".
                return $"{ImageMaskDto.NumberOfOccurrences} {Strings.Images}" +
                    $" ({ImageMaskDto.ImageMask}, {TotalImageSizeMb:F0} MB)";
            }
        }

        private void BrowseImageFolder()
        {
            // Opens the dialog at the current folder; a cancel or a blank result leaves everything
            // unchanged.
            var folder = _dialogService.OpenDirectory(ImageFolder, false);
            if (folder.Canceled || string.IsNullOrWhiteSpace(folder.DirectoryFullName))
                return;

            ImageFolder = folder.DirectoryFullName;
        }

        protected virtual async Task RefreshImageMaskAsync()
        {
            // The folder is read once so that all later steps use the same value even if
            // ImageFolder changes during an await.
            var folder = ImageFolder;
            var version = ++_refreshVersion;
            var imageMask = folder == null
                ? null
                : await _mediator.Send(new DetectImageMaskForDirectory(folder));
            if (version != _refreshVersion)
                return;
            // The mask is stored before the size and the first image arrive, so for a short time
            // ImageInfo can show the new mask with the previous total size.
            ImageMaskDto = imageMask;
            if (folder != null && imageMask != null)
            {
                var totalImageSizeMb = await _mediator.Send(new GetTotalImageSizeInFolder(folder, imageMask.ImageMask));
                if (version != _refreshVersion)
                    return;
                TotalImageSizeMb = totalImageSizeMb;

                // The mask is used as a search pattern for enumeration and the first match becomes
                // the preview.
                var firstImageFile = Directory.EnumerateFiles(folder, imageMask.ImageMask).First();
                // The loaded image is disposed at the end of this block, after conversion to a
                // bitmap and reading its size.
                using var image = await _mediator.Send(new LoadImageFromFile(firstImageFile));
                if (version != _refreshVersion)
                    return;
                Image = image.ToWritableBitmap();
                ImageResolution = image.Size;
            }
            else
            {
                // With no folder or no detected mask, the size, preview and resolution all go back
                // to their empty values.
                TotalImageSizeMb = 0f;
                Image = null;
                ImageResolution = Size2I.Zero;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Protected so derived classes can raise change notifications, and CallerMemberName fills
        /// in the calling property's name.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
