/*
 * Logs a failed task's exception and, when a dialog service is given, shows the user an error
 * dialog built from it. The async void variant lets this handling be started from synchronous code
 * without awaiting it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Privenex.Infrastructure;
using IUiDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;

namespace Privenex.WpfUtils
{
    public static class LoggerExtensions
    {
        public static async void DialogTaskException(
            this ILogger log,
            Exception ex,
            IUiDialogService? dialogService = null,
            string? errorMessage = null)
        {
            await DialogTaskExceptionAsync(log, ex, dialogService, errorMessage).ConfigureAwait(true);
        }

        public static async Task DialogTaskExceptionAsync(
            this ILogger log,
            Exception ex,
            IUiDialogService? dialogService = null,
            string? errorMessage = null)
        {
            // The original exception is logged before it is unwrapped below. A null errorMessage
            // is concatenated as empty text.
            log.Error("Error while executing task: " + errorMessage, ex);

            if (dialogService != null)
            {
                // Only one level of InnerException is unwrapped. For example, a task exception
                // wrapping a FileNotFoundException with errorMessage "Load failed" gives this
                // dialog text: "Load failed", a new line, that exception's message, a new line,
                // and its FileName.
                ex = ex.InnerException ?? ex;
                string? msg = ex is LocalizableException localizableException
                    ? localizableException.UiMessage
                    : ex.Message;

                if (ex is FileNotFoundException fnfe)
                {
                    msg += Environment.NewLine + fnfe.FileName;
                }

                if (errorMessage != null)
                {
                    msg = $"{errorMessage}{Environment.NewLine}{msg}";
                }

                // Ignore pressed button - dialog was called only to inform user
                await dialogService.ShowInfo(
                        Resources.Strings.Error,
                        msg)
                    .ConfigureAwait(true);
            }
        }
    }
}
