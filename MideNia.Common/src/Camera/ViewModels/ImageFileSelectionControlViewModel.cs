/*
 * Lets the user pick one image file and loads it into a bitmap plus its pixel size. The browse
 * command opens a file dialog filtered to the known image masks and assigns the chosen path to
 * ImageFilePath. Each change of that path starts an asynchronous reload through the mediator,
 * which either fills Image and ImageResolution or clears them when the path is null.
 */
using Privenex.Application.Requests.Cameras.Queries;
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
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Utils.Wpf.Ui.Dialogs;


namespace MideNia.Common.Camera.ViewModels
{
    public class ImageFileSelectionControlViewModel : INotifyPropertyChanged
    {
        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private string? _imageFilePath;


        public ImageFileSelectionControlViewModel(IMediator mediator, IDialogService dialogService)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            // The command takes no parameter and is always executable.
            BrowseImageFileCommand = new DelegateCommand(BrowseImageFile);
        }

        public ICommand BrowseImageFileCommand { get; }

        public Size2I ImageResolution { get; private set; } = Size2I.Zero;

        public string? ImageFilePath
        {
            get => _imageFilePath;
            set
            {
                // An ordinal, case-sensitive match means reselecting the same path does not
                // reload, but a path differing only in letter case does.
                if (string.Equals(_imageFilePath, value, StringComparison.Ordinal)
                    )
                    return;

                _imageFilePath = value;
                // Starts the reload without awaiting it, so the setter returns before Image and
                // ImageResolution change.
                NotifyTask.Create(RefreshImageAsync);
            }
        }

        public WriteableBitmap? Image { get; private set; }

        private void BrowseImageFile()
        {
            // Builds a dialog filter of the form "label|mask1;mask2", joining every known mask
            // into one entry.
            string fileTypes = $"{Strings.ImageFiles}|{string.Join(";", ImageBFactoryCv.ImageFileMasks)}";
            var file = _dialogService.OpenFile(ImageFilePath, fileTypes);
            // A cancelled dialog or a blank name leaves the current path and image untouched.
            if (file.Canceled || string.IsNullOrWhiteSpace(file.FileFullName))
                return;

            ImageFilePath = file.FileFullName;
        }

        private async Task RefreshImageAsync()
        {
            if (ImageFilePath != null)
            {
                // The loaded image is disposed when this block ends, after it has been copied into
                // a WriteableBitmap and its size has been read.
                using var image = await _mediator.Send(new LoadImageFromFile(ImageFilePath));
                Image = image.ToWritableBitmap();
                ImageResolution = image.Size;
            }
            else
            {
                // A null path resets to no image and a zero size, matching the initial state.
                Image = null;
                ImageResolution = Size2I.Zero;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
