/*
 * Wraps another dialog service so that showing a dialog is bracketed by notifications on
 * EventNotifier. A notification with true is published before the inner call, and a matching one
 * with false after the call completes, fails or closes. Question and info dialogs without an
 * explicit host raise both the possible-airspace and the user-interaction notification. Custom
 * dialogs raise only the airspace one. Progress dialogs raise the airspace one plus a
 * progress-state change, and both are undone from the dialog's closing callback. Overloads that
 * take a dialog host, the file and folder pickers, and host registration pass straight through
 * without notifications.
 */
using System;
using System.Threading.Tasks;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using IUiDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;

namespace Privenex.WpfUtils
{
    public class AirspaceAwareDialogService : IUiDialogService
    {
        /// <summary>
        /// Inner service that does the actual showing; every member delegates to it, and the
        /// constructor rejects null so no member needs a null check.
        /// </summary>
        private readonly IUiDialogService _dialog;

        public AirspaceAwareDialogService(IUiDialogService dialogService)
        {
            _dialog = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        public bool IsDialogOpen => _dialog.IsDialogOpen;

        public void RegisterDialogHost(IDialogHost dialogHost) => _dialog.RegisterDialogHost(dialogHost);

        public async Task<DialogResult> ShowQuestion(string title, string message, QuestionDialogSettings? questionDialogSettings = null)
        {
            EventNotifier.Publish(new PossibleAirspaceProblemNotification(true));
            EventNotifier.Publish(new UserInteractionRequiredNotification(true));
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the finally block
                // publishes the false notifications on the same context that published the true
                // ones. The finally also runs when the inner dialog throws, so each true is always
                // followed by a false.
                return await _dialog.ShowQuestion(title, message, questionDialogSettings).ConfigureAwait(true);
            }
            finally
            {
                EventNotifier.Publish(new PossibleAirspaceProblemNotification(false));
                EventNotifier.Publish(new UserInteractionRequiredNotification(false));
            }
        }

        /// <summary>
        /// Unlike the host-less overload, this one publishes no notifications.
        /// </summary>
        public async Task<DialogResult> ShowQuestion(IDialogHost dialogHost, string title, string message, QuestionDialogSettings? questionDialogSettings = null)
        {
            return await _dialog.ShowQuestion(dialogHost, title, message, questionDialogSettings).ConfigureAwait(true);
        }

        public async Task ShowInfo(string title, string message, DialogSettings? dialogSettings = null)
        {
            EventNotifier.Publish(new PossibleAirspaceProblemNotification(true));
            EventNotifier.Publish(new UserInteractionRequiredNotification(true));
            try
            {
                await _dialog.ShowInfo(title, message, dialogSettings).ConfigureAwait(true);
            }
            finally
            {
                EventNotifier.Publish(new PossibleAirspaceProblemNotification(false));
                EventNotifier.Publish(new UserInteractionRequiredNotification(false));
            }
        }

        public async Task ShowInfo(IDialogHost dialogHost, string title, string message, DialogSettings? dialogSettings = null)
        {
            await _dialog.ShowInfo(dialogHost, title, message, dialogSettings).ConfigureAwait(true);
        }

        /// <summary>
        /// Only the airspace notification is raised here, so subscribers to the user-interaction
        /// notification are not told about custom dialogs.
        /// </summary>
        public async Task<DialogResult> ShowCustomDialog(ICustomDialogViewModel viewModel, DialogSettings? dialogSettings = null)
        {
            EventNotifier.Publish(new PossibleAirspaceProblemNotification(true));
            try
            {
                return await _dialog.ShowCustomDialog(viewModel, dialogSettings).ConfigureAwait(true);
            }
            finally
            {
                EventNotifier.Publish(new PossibleAirspaceProblemNotification(false));
            }
        }

        public OpenDirectoryDialogResult ShowOpenDirectoryDialog(OpenDirectoryDialogSettings? dialogSettings = null)
        {
            return _dialog.ShowOpenDirectoryDialog(dialogSettings);
        }

        public FileDialogResult ShowOpenFileDialog(OpenFileDialogSettings? dialogSettings = null)
        {
            return _dialog.ShowOpenFileDialog(dialogSettings);
        }

        public FileDialogResult ShowSaveFileDialog(SaveFileDialogSettings? dialogSettings = null)
        {
            return _dialog.ShowSaveFileDialog(dialogSettings);
        }

        public IProgressDialog ShowProgressDialog(string message, bool isIndeterminate = true, System.Threading.CancellationTokenSource? cts = null, Action? onClosing = null)
        {
            EventNotifier.Publish(new PossibleAirspaceProblemNotification(true));
            // The published state depends on the mode: an indeterminate dialog reports
            // ShowingProgressDialog, a determinate one ReportingProgress.
            EventNotifier.Publish(
                new ProgressReportingStateChangedNotification(
                    isIndeterminate
                        ? ProgressReportingState.ShowingProgressDialog
                        : ProgressReportingState.ReportingProgress));
            // The false notifications are not published here but from the closing callback handed
            // to the inner dialog. They therefore arrive when the dialog closes, after the
            // caller's own onClosing has run. The result is wrapped so that setting Value also
            // publishes progress notifications.
            return new ProgressWithNotification(
                _dialog.ShowProgressDialog(message, isIndeterminate, cts, onClosing: () =>
                {
                    onClosing?.Invoke();
                    EventNotifier.Publish(new PossibleAirspaceProblemNotification(false));
                    EventNotifier.Publish(
                        new ProgressReportingStateChangedNotification(ProgressReportingState.NotReportingProgress));
                }));
        }
    }
}
