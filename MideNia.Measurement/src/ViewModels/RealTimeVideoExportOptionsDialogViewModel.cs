using MideNia.Common.Dialogs.ViewModels;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Measurement.ViewModels
{
    /// <summary>
    /// View model for export video dialog when using real-time data
    /// </summary>
    public class RealTimeVideoExportOptionsDialogViewModel : ColoredVideoExportOptionsDialogViewModelBase
    {
        /// <summary>
        /// Stops the dialog from closing while an export runs.
        /// </summary>
        private bool _isExportActive;
        private bool _appendTimestampToFilename;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dialogService">Underlying dialog service</param>
        public RealTimeVideoExportOptionsDialogViewModel(IDialogService dialogService) : base(dialogService)
        {
        }

        /// <summary>
        /// Video export is active
        /// </summary>
        public bool IsExportActive
        {
            get => this._isExportActive;
            set
            {
                if (this._isExportActive == value)
                    return;
                this._isExportActive = value;
                this.OnPropertyChanged(nameof(this.IsExportActive));
            }
        }

        /// <summary>
        /// True to append timestamp information to video output file
        /// </summary>
        public bool AppendTimestampToFilename
        {
            get => this._appendTimestampToFilename;
            set
            {
                if (this._appendTimestampToFilename == value)
                    return;
                this._appendTimestampToFilename = value;
                this.OnPropertyChanged(nameof(this.AppendTimestampToFilename));
            }
        }

        /// <inheritdoc />
        public override bool OnClosing(DialogResult result)
        {
            return !IsExportActive || base.OnClosing(result);
        }
    }
}
