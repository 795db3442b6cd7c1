/*
 * Predicts how many images and how much disk space remain after trimming a recording to a selected
 * range sampled every Nth image. The user can optionally keep the images outside that range. The
 * PropertyChanged library weaves change notification into this class, so the computed getters are
 * re-read when KeepNotSelectedRange changes.
 */
using PropertyChanged;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.PostProcess.Dialogs
{
    [AddINotifyPropertyChangedInterface]
    public class TrimDataDialogViewModel : ICustomDialogViewModel
    {
        private readonly int _selectedImageCount;
        private readonly int _selectedImageStep;

        public TrimDataDialogViewModel(int originalImageCount, float originalSizeGb, int selectedImageCount, int selectedImageStep)
        {
            _selectedImageCount = selectedImageCount;
            _selectedImageStep = selectedImageStep;

            OriginalImageCount = originalImageCount;
            OriginalSizeGb = originalSizeGb;
            // Keeping the unselected range starts switched on whenever that option is available.
            KeepNotSelectedRange = CanKeepNotSelectedRange;
        }

        public int OriginalImageCount { get; }

        public float OriginalSizeGb { get; }

        public int ResultingImageCount
        {
            get
            {
                // This is a ceiling division. For example, 10 selected images with step 3 gives
                // (10 + 2) / 3 = 4, which keeps images 0, 3, 6 and 9. A step of zero would throw.
                int imageCount = (_selectedImageCount + _selectedImageStep - 1) / _selectedImageStep;
                if (KeepNotSelectedRange)
                    imageCount += OriginalImageCount - _selectedImageCount;

                return imageCount;
            }
        }

        public float ResultingSizeGb
        {
            get
            {
                // The size is estimated by scaling the number of resulting images by the average
                // size of one original image.
                return ResultingImageCount * (OriginalSizeGb / OriginalImageCount);
            }
        }

        public int ResultingSizePercent
        {
            get
            {
                if (OriginalImageCount <= 0)
                    return 0;

                // Integer division truncates the result. For example, 4 images out of 30 shows 13
                // percent.
                return 100 * ResultingImageCount / OriginalImageCount;
            }
        }

        /// <summary>
        /// With step 1, keeping the unselected range would give back the original data, and with a
        /// full selection there is nothing outside it. In either case the option is not offered.
        /// </summary>
        public bool CanKeepNotSelectedRange => OriginalImageCount != _selectedImageCount && _selectedImageStep > 1;

        public bool KeepNotSelectedRange { get; set; }

        #region ICustomDialogViewModel

        bool ICustomDialogViewModel.ShowCustomCloseButton { get; set; }

        string ICustomDialogViewModel.CustomCloseButtonText { get; set; }

        public IDialogHost DialogHost { get; set; }

        /// <summary>
        /// Closing is allowed for every result.
        /// </summary>
        public bool OnClosing(DialogResult result)
        {
            return true;
        }

        #endregion
    }
}
