/*
 * Fluent helpers that attach error logging to a NotifyTask by wrapping it in a logging adapter and
 * returning the same task, so calls can be chained. The task's event subscription keeps the
 * adapter referenced.
 */
using Nito.Mvvm;
using Utils.Logger;

namespace Privenex.WpfUtils.Tasks;

public static class NotifyTaskExtensions
{
  public static NotifyTask WithLogger(this NotifyTask notifyTask, ILogger logger)
  {
    var adapter = new NotifyTaskLoggingAdapter(notifyTask, logger, null);
    return adapter.NotifyTask;
  }

  public static NotifyTask WithLogger(this NotifyTask notifyTask, ILogger logger, string errorMessage)
  {
    var adapter = new NotifyTaskLoggingAdapter(notifyTask, logger, errorMessage);
    return adapter.NotifyTask;
  }
}
