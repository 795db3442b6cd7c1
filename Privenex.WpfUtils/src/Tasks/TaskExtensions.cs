using System;
using System.Threading.Tasks;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace Privenex.WpfUtils.Tasks;

public static partial class TaskExtensions
{
  /// <summary>
  /// Fire-and-forget async void that awaits the task and routes any exception to the logger,
  /// optionally with a dialog service and message. Callers cannot await it or observe its
  /// completion.
  /// </summary>
  public static async void WithLogger(
    this Task task,
    ILogger log,
    IDialogService? dialogService = null,
    string? errorMessage = null
  )
  {
    try
    {
      // ConfigureAwait(true) resumes on the captured context, such as the UI thread, before
      // logging.
      await task.ConfigureAwait(true);
    }
    catch (Exception e)
    {
      log.DialogTaskException(e, dialogService, errorMessage);
    }
  }
}
