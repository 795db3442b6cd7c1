/*
 * Estimates the result of a trim for a confirmation dialog. It starts from the original image
 * count and size and the selected count and step, and derives the resulting count, size and
 * percentage. Toggling KeepNotSelectedRange re-raises all three values, since none of them is
 * stored.
 */
using System;
using System.ComponentModel;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.PostProcess.ViewModels
{
    public class TrimDataDialogViewModel : ICustomDialogViewModel, INotifyPropertyChanged
    {
        private readonly int _selectedImageCount;
        private readonly int _selectedImageStep;

        private bool _keepNotSelectedRange;

        private bool _showCustomCloseButton;
        private string? _customCloseButtonText;

        public TrimDataDialogViewModel(int originalImageCount, float originalSizeGb, int selectedImageCount, int selectedImageStep)
        {
            _selectedImageCount = selectedImageCount;
            _selectedImageStep = selectedImageStep;

            OriginalImageCount = originalImageCount;
            OriginalSizeGb = originalSizeGb;
        }

        public int OriginalImageCount { get; }

        public float OriginalSizeGb { get; }

        public int ResultingImageCount
        {
            get
            {
                // Ceiling division, so the first selected image is always kept: 10 selected at
                // step 3 give (10+2)/3 = 4 images.
                var primaryRangeImageCount = (_selectedImageCount + _selectedImageStep - 1) / _selectedImageStep;
                // When kept, the unselected images are added unthinned: 100 original with 10
                // selected add 90.
                var secondaryRangeImageCount = KeepNotSelectedRange ? OriginalImageCount - _selectedImageCount : 0;
                return primaryRangeImageCount + secondaryRangeImageCount;
            }
        }

        /// <summary>
        /// Scales by the average size per image: 4 of 100 images totalling 5 GB give 0.2 GB.
        /// </summary>
        public float ResultingSizeGb => ResultingImageCount * (OriginalSizeGb / OriginalImageCount);

        /// <summary>
        /// Integer division truncates: 94 of 100 give 94, and an original count of 0 gives 0.
        /// </summary>
        public int ResultingSizePercent => OriginalImageCount > 0 ? 100 * ResultingImageCount / OriginalImageCount : 0;

        /// <summary>
        /// With a step of 1, keeping the unselected range would restore the original count, so the
        /// option is offered only when it changes the result.
        /// </summary>
        public bool CanKeepNotSelectedRange => OriginalImageCount != _selectedImageCount && _selectedImageStep > 1;

        public bool KeepNotSelectedRange
        {
            get => _keepNotSelectedRange;
            set
            {
                if (_keepNotSelectedRange == value)
                {
                    return;
                }

                _keepNotSelectedRange = value;
                // The derived values have no fields of their own, so their changes are raised
                // here.
                RaisePropertyChanged(nameof(ResultingImageCount));
                RaisePropertyChanged(nameof(ResultingSizeGb));
                RaisePropertyChanged(nameof(ResultingSizePercent));
                RaisePropertyChanged(nameof(KeepNotSelectedRange));
            }
        }

        /// <summary>
        /// An explicit interface implementation, reachable only through ICustomDialogViewModel.
        /// </summary>
        bool ICustomDialogViewModel.ShowCustomCloseButton
        {
            get => _showCustomCloseButton;
            set
            {
                if (_showCustomCloseButton == value)
                {
                    return;
                }

                _showCustomCloseButton = value;
                RaisePropertyChanged(nameof(ICustomDialogViewModel.ShowCustomCloseButton));
            }
        }

        string? ICustomDialogViewModel.CustomCloseButtonText
        {
            get => _customCloseButtonText;
            set
            {
                if (string.Equals(_customCloseButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _customCloseButtonText = value;
                RaisePropertyChanged(nameof(ICustomDialogViewModel.CustomCloseButtonText));
            }
        }

        /// <summary>
        /// Never vetoes closing, whatever the result.
        /// </summary>
        public bool OnClosing(DialogResult result) => true;

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
