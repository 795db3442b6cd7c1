/*
 * Tracks an image folder chosen by the user. Whenever the folder changes, it asks the mediator for
 * the image mask detected in that folder, the total size of the matching files and a preview
 * loaded from the first matching file, and exposes each result as a bindable property. Setting
 * ImageFolder, directly or through the directory dialog of BrowseImageFolderCommand, raises
 * notifications and starts RefreshImageMaskAsync in the background. After every await, the refresh
 * compares the folder it started with against ImageFolder and stops when they differ, so an older,
 * slower refresh cannot overwrite results for a newer folder. ImageInfo is derived from
 * ImageFolder, ImageMaskDto and TotalImageSizeMb, and each of their setters re-raises it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Prism.Commands;

using Nito.Mvvm;

using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Wpf;

using MediatR;

using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Methods.Queries;

using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MideNia.PostProcess.Resources;

namespace MideNia.PostProcess.ViewModels
{
    /// <summary>
    /// ViewModel that includes basic data about the folder and discovered camera in it.
    /// </summary>
    public class FolderCameraInfoViewModel : INotifyPropertyChanged
    {
        private readonly IDialogService _dialogService;
        private readonly IMediator _mediator;

        private string _imageFolder;

        private Size2I _imageResolution;
        private WriteableBitmap _image;

        private ImageMaskDto _imageMaskDto;
        private float _totalImageSizeMb;

        public FolderCameraInfoViewModel(IMediator mediator, IDialogService dialogService)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            // The command starts the browse task without awaiting it and hands the task to
            // WithLogger together with the dialog service.
            BrowseImageFolderCommand = new DelegateCommand(() => BrowseImageFolderAsync().WithLogger(Log, dialogService));
        }

        public string ImageFolder
        {
            get => _imageFolder;
            set
            {
                // There is no equality check, so assigning the same path still raises all
                // notifications and starts a fresh refresh. The refresh is started last, after the
                // notifications, and reads ImageFolder itself rather than receiving the value.
                _imageFolder = value;
                OnPropertyChanged(nameof(ImageFolderShort));
                OnPropertyChanged(nameof(ImageInfo));
                OnPropertyChanged(nameof(ImageFolder));

                NotifyTask.Create(RefreshImageMaskAsync).WithLogger(Log, Common.Resources.Strings.RetrieveImageMaskFailed);
            }
        }

        public string ImageFolderShort
        {
            get
            {
                if (ImageFolder == null)
                    return null;
                // Example: C:\Data\Run1\Cam0 splits into four parts and yields ...\Run1\Cam0\,
                // while a path with at most two parts, such as C:\Data, is returned unchanged.
                string[] parts = ImageFolder.Split('\\');
                if (parts.Length <= 2)
                    return ImageFolder;
                return @"...\" + parts[parts.Length - 2] + "\\" + parts[parts.Length - 1] + "\\";
            }
        }

        public ICommand BrowseImageFolderCommand { get; }

        public Size2I ImageResolution
        {
            get => _imageResolution;
            private set
            {
                if (_imageResolution == value)
                    return;
                _imageResolution = value;
                OnPropertyChanged();
            }
        }

        public WriteableBitmap Image
        {
            get => _image;
            private set
            {
                if (Equals(_image, value))
                    return;
                _image = value;
                OnPropertyChanged();
            }
        }

        public ImageMaskDto ImageMaskDto
        {
            get => _imageMaskDto;
            private set
            {
                if (Equals(_imageMaskDto, value))
                    return;
                _imageMaskDto = value;
                // ImageInfo depends on this value, so it is notified alongside it.
                OnPropertyChanged(nameof(ImageInfo));
                OnPropertyChanged();
            }
        }

        public float TotalImageSizeMb
        {
            get => _totalImageSizeMb;
            private set
            {
                if (_totalImageSizeMb == value)
                    return;
                _totalImageSizeMb = value;
                OnPropertyChanged(nameof(ImageInfo));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// There are three cases. No folder gives an empty string, and a folder without a detected
        /// mask gives the NoImageFound text. Otherwise the text holds count, mask and size: 12
        /// occurrences, mask *.png and 34.6 MB give 12, the Images text, then (*.png, 35 MB),
        /// because F0 rounds.
        /// </summary>
        public string ImageInfo =>
            String.IsNullOrEmpty(ImageFolder) ? String.Empty :
            ImageMaskDto is null ? Common.Resources.Strings.NoImageFound :
            $"{ImageMaskDto.NumberOfOccurrences} {Common.Resources.Strings.Images} ({ImageMaskDto.ImageMask}, {TotalImageSizeMb:F0} MB)";

        private async Task BrowseImageFolderAsync()
        {
            // The dialog opens at the current folder. On cancel ImageFolder is left as it is;
            // otherwise assigning it triggers the refresh.
            OpenDirectoryDialogSettings settings = new OpenDirectoryDialogSettings()
                                                   {
                                                       InitialDirectory = ImageFolder
                                                   };
            var result = _dialogService.ShowOpenDirectoryDialog(settings);
            if (result.Canceled)
                return;

            ImageFolder = result.DirectoryFullName;
        }

        protected virtual async Task RefreshImageMaskAsync()
        {
            // This snapshot is the folder this run works for, and each later comparison with
            // ImageFolder drops the results if another folder was picked meanwhile.
            // ConfigureAwait(true) keeps continuations on the captured context, so the property
            // changes are raised there.
            string folder = ImageFolder;
            ImageMaskDto mask = folder is not null
                           ? await _mediator.Send(new DetectImageMaskForDirectory(folder))
                                            .ConfigureAwait(true)
                           : null;
            if (folder != ImageFolder)
                return;
            // The mask is applied before the size and preview requests, so for a moment ImageInfo
            // shows the new count and mask with the previous size.
            ImageMaskDto = mask;

            if (folder is not null && mask is not null)
            {
                float totalImageSizeMb = await _mediator.Send(
                                                       new GetTotalImageSizeInFolder(folder,
                                                                                     mask.ImageMask));
                if (folder != ImageFolder)
                    return;
                TotalImageSizeMb = totalImageSizeMb;

                // The preview comes from the first file matching the mask, and the code relies on
                // the detected mask matching at least one file in the folder.
                string filePath = Directory.EnumerateFiles(folder, mask.ImageMask).First();
                // The loaded image is disposed at the end of the block, after it has been
                // converted into a WriteableBitmap and its size has been read.
                using var image = await _mediator.Send(new LoadImageFromFile(filePath))
                                                 .ConfigureAwait(true);
                if (folder != ImageFolder)
                    return;
                Image = image.ToWritableBitmap();
                ImageResolution = image.Size;
            }
            else
            {
                // With no folder or no mask, size, preview and resolution are reset so that
                // nothing from an earlier folder remains.
                TotalImageSizeMb = 0;
                Image = null;
                ImageResolution = Size2I.Zero;
            }
        }

        #region INPC

        private static readonly ILogger Log = LogManager.GetLogger(typeof(AddRecordCameraInfoVm));

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
