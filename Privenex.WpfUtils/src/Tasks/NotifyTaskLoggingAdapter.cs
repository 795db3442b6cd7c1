/*
 * Watches a NotifyTask and reports its failure. It always logs through the logger, and when an
 * error message is given it also publishes a user notification built from that message and the
 * exception text. It covers both a task that is already faulted at construction and later changes
 * to Exception.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using Nito.Mvvm;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace Privenex.WpfUtils.Tasks;

public class NotifyTaskLoggingAdapter
{
  private readonly ILogger _log;
  private readonly string _errorMessage;

  public NotifyTask NotifyTask { get; }

  internal NotifyTaskLoggingAdapter(NotifyTask notifyTask, ILogger log, string errorMessage)
  {
    _log = log ?? throw new ArgumentNullException(nameof(log));
    _errorMessage = errorMessage;
    NotifyTask = notifyTask ?? throw new ArgumentNullException(nameof(notifyTask));

    // The subscription catches faults raised later, and the IsFaulted check below handles a task
    // that failed before the adapter was created.
    NotifyTask.PropertyChanged += NotifyTaskOnPropertyChanged;

    if (notifyTask.IsFaulted)
    {
      ReportError();
    }
  }

  private void NotifyTaskOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
  {
    if (propertyChangedEventArgs.PropertyName == nameof(NotifyTask.Exception))
    {
      ReportError();
    }
  }

  private void ReportError()
  {
    // Logging happens for every reported fault, and a null message stops here without a
    // notification.
    _log.DialogTaskException(NotifyTask.Exception!, null, _errorMessage);

    if (_errorMessage == null)
    {
      return;
    }

    // The inner exception is preferred because the outer one usually wraps the real failure. The
    // outer one is used when there is no inner.
    var innerException = NotifyTask.Exception!.InnerException ?? NotifyTask.Exception;

    // A LocalizableException supplies a UI-ready message, and other exceptions use their raw
    // Message. For example, "Load failed" and "Timeout" publish "Load failed Timeout".
    string exceptionMessage = innerException is LocalizableException localizableException
      ? localizableException.UiMessage
      : innerException.Message;

    EventNotifier.Publish(new GenericErrorNotification(_errorMessage + " " + exceptionMessage));
  }

}
