/*
 * Backs a dialog for reassigning a probe's output values to output devices and channels,
 * delegating the assignment work to the injected IOutputsAssignmentViewModel. InitializeAsync
 * loads the devices first, then applies the existing configs and reports any missing devices or
 * channels in ErrorMessage. On an affirmative close, OnClosing returns false with an error while
 * the assignment cannot produce a dto. CreateDto returns the assignment's result. Property setters
 * skip unchanged values and raise PropertyChanged for bindings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MideNia.Outputs.ViewModels.Assignment;
using Privenex.Application.Requests.Methods.Dtos;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using MideNia.Measurement.Resources;
using System;

namespace MideNia.Measurement.ViewModels.Devices
{
    public class UpdateOutputsDialogViewModel : IUpdateOutputsDialogViewModel, ICustomDialogViewModel, INotifyPropertyChanged
    {
        private string errorMessage;
        private bool showCustomCloseButton;
        private string customCloseButtonText;
        private IDialogHost dialogHost;

        public IOutputsAssignmentViewModel OutputsAssignmentViewModel { get; }

        public string ErrorMessage
        {
            get => errorMessage;
            private set
            {
                // Ordinal comparison; an unchanged message raises no events.
                if (string.Equals(errorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                errorMessage = value;

                // HasErrors is derived from ErrorMessage, so it is notified on every change as
                // well.
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only messages count as no error.
        /// </summary>
        public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);

        public UpdateOutputsDialogViewModel(IOutputsAssignmentViewModel outputsAssignmentViewModel)
        {
            OutputsAssignmentViewModel = outputsAssignmentViewModel ?? throw new ArgumentNullException(nameof(outputsAssignmentViewModel));
        }

        public async Task InitializeAsync(OutputValueConfigsDto probeOutputValueConfigs)
        {
            // Awaited before SetAssociatedOutputValues, so the existing configs are applied only
            // after the devices have been loaded.
            await OutputsAssignmentViewModel.InitializeDevicesAsync().ConfigureAwait(true);
            OutputsAssignmentViewModel.SetAssociatedOutputValues(probeOutputValueConfigs);

            if (OutputsAssignmentViewModel.MissingDeviceOrChannelNames.Count > 0)
            {
                // Missing names are joined with ", " on a new line after the not-running text,
                // e.g. two missing names A and B give the text, a line break, then "A, B".
                ErrorMessage = $"{Strings.OutputDevicesNotRunning}{Environment.NewLine}{string.Join(", ", OutputsAssignmentViewModel.MissingDeviceOrChannelNames)}";
            }
        }

        public OutputValueConfigsDto CreateDto()
        {
            return OutputsAssignmentViewModel.CreateDto();
        }

        bool ICustomDialogViewModel.ShowCustomCloseButton
        {
            get => showCustomCloseButton;
            set
            {
                if (showCustomCloseButton == value)
                {
                    return;
                }

                showCustomCloseButton = value;

                // nameof on the interface member yields the plain name ShowCustomCloseButton,
                // which is the name bindings listen for.
                OnPropertyChanged(nameof(ICustomDialogViewModel.ShowCustomCloseButton));
            }
        }

        string ICustomDialogViewModel.CustomCloseButtonText
        {
            get => customCloseButtonText;
            set
            {
                if (string.Equals(customCloseButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                customCloseButtonText = value;

                OnPropertyChanged(nameof(ICustomDialogViewModel.CustomCloseButtonText));
            }
        }

        public IDialogHost DialogHost
        {
            get => dialogHost;

            set
            {
                // The static object.Equals treats two nulls as equal and otherwise uses the host's
                // own equality.
                if (Equals(dialogHost, value))
                {
                    return;
                }

                dialogHost = value;

                OnPropertyChanged(nameof(DialogHost));
            }
        }

        /// <summary>
        /// Only an affirmative result is validated. Any other result returns true and clears the
        /// error, including one set by InitializeAsync.
        /// </summary>
        public bool OnClosing(DialogResult result)
        {
            if (result.IsAffirmative() && !OutputsAssignmentViewModel.CanCreateDto())
            {
                ErrorMessage = Strings.AnalogOutputsMustHaveValidRange;
                return false;
            }

            ErrorMessage = null;

            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
