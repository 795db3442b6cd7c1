/*
 * Backs a dialog for choosing one method from a given list together with an import mode, and shows
 * how many probes the chosen method holds. The first method is preselected, and each change of
 * selection re-announces the probe count text and the tooltip built from that method's probes.
 * OnClosing accepts every result, so nothing is validated here.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privenex.Application.Requests.Methods.Dtos;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs.ViewModels
{
    public class ImportProbesRealtimeDialogViewModel : ICustomDialogViewModel, INotifyPropertyChanged
    {
        public ImportProbesRealtimeDialogViewModel(IReadOnlyList<MethodFileInfoDto> availableMethods)
        {
            // At least one method is required, since the first entry becomes the initial selection
            // and both probe texts read SelectedMethod.
            if (availableMethods.Count == 0)
            {
                throw new System.ArgumentException("No available method provided.", nameof(availableMethods));
            }

            AvailableMethods = availableMethods;
            // Assigned through the setter, so the same change path runs as for later selections.
            SelectedMethod = availableMethods[0];
        }

        private bool _showCustomCloseButton;
        private string _customCloseButtonText;
        private IDialogHost _dialogHost;
        private MethodFileInfoDto _selectedMethod;
        private ImportProbesModeDto _mode = ImportProbesModeDto.Both;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ShowCustomCloseButton
        {
            get => _showCustomCloseButton;
            set
            {
                if (_showCustomCloseButton == value)
                {
                    return;
                }

                _showCustomCloseButton = value;
                OnPropertyChanged(nameof(ShowCustomCloseButton));
            }
        }

        public string CustomCloseButtonText
        {
            get => _customCloseButtonText;
            set
            {
                if (string.Equals(_customCloseButtonText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _customCloseButtonText = value;
                OnPropertyChanged(nameof(CustomCloseButtonText));
            }
        }

        public IDialogHost DialogHost
        {
            get => _dialogHost;
            set
            {
                if (System.Object.Equals(_dialogHost, value))
                {
                    return;
                }

                _dialogHost = value;
                OnPropertyChanged(nameof(DialogHost));
            }
        }

        public IReadOnlyList<MethodFileInfoDto> AvailableMethods { get; }

        public MethodFileInfoDto SelectedMethod
        {
            get => _selectedMethod;
            set
            {
                if (System.Object.Equals(_selectedMethod, value))
                {
                    return;
                }

                // Both probe texts are computed from SelectedMethod, so their bindings must
                // refresh whenever it changes.
                _selectedMethod = value;
                OnPropertyChanged(nameof(SelectedProbeCountString));
                OnPropertyChanged(nameof(SelectedProbesTooltip));
                OnPropertyChanged(nameof(SelectedMethod));
            }
        }

        public string SelectedProbeCountString
        {
            get
            {
                // Chooses plural, singular or zero wording. For 3 probes the text is "3 " followed
                // by the Probes and HoverForInfo strings, for 1 probe it uses the singular Probe
                // string, and for 0 it omits the hover hint because the tooltip is then empty.
                return SelectedMethod.Probes.Count > 1
                    ? $"{SelectedMethod.Probes.Count} {Resources.Strings.Probes} {Resources.Strings.HoverForInfo}"
                    : SelectedMethod.Probes.Count == 1
                    ? $"1 {Resources.Strings.Probe} {Resources.Strings.HoverForInfo}"
                    : $"0 {Resources.Strings.Probes}";
            }
        }

        /// <summary>
        /// With no probes the tooltip is null; otherwise it has one line per probe, "display name -
        /// type name", joined with the platform newline.
        /// </summary>
        public string SelectedProbesTooltip =>
            SelectedMethod.Probes.Count == 0
            ? default
            : string.Join(
                System.Environment.NewLine,
                SelectedMethod.Probes.Select(item => $"{item.ProbeDisplayName} - {item.ProbeTypeName}"));

        public ImportProbesModeDto Mode
        {
            get => _mode;
            set
            {
                if (_mode == value)
                {
                    return;
                }

                _mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        public bool OnClosing(DialogResult result)
        {
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
