// Stand-in for Nito.Mvvm.Async, which no registry here serves: watches a task and raises property changes when it completes, so views can bind to its state.
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Nito.Mvvm
{
    public sealed class NotifyTask : INotifyPropertyChanged
    {
        private NotifyTask(Task task)
        {
            Task = task ?? throw new ArgumentNullException(nameof(task));
            TaskCompleted = MonitorTaskAsync(task);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Task Task { get; }

        /// <summary>
        /// Completes (never faults) once the watched task has finished and the change notifications are raised.
        /// </summary>
        public Task TaskCompleted { get; }

        public bool IsCompleted => Task.IsCompleted;

        public bool IsNotCompleted => !Task.IsCompleted;

        public bool IsFaulted => Task.IsFaulted;

        public AggregateException Exception => Task.Exception;

        public Exception InnerException => Exception?.InnerException;

        public string ErrorMessage => InnerException?.Message;

        public static NotifyTask Create(Task task) => new NotifyTask(task);

        public static NotifyTask Create(Func<Task> asyncAction) => Create(asyncAction());

        private async Task MonitorTaskAsync(Task task)
        {
            try
            {
                await task;
            }
            catch
            {
                // The failure is read through Exception, IsFaulted and ErrorMessage.
            }
            finally
            {
                NotifyProperties(task);
            }
        }

        private void NotifyProperties(Task task)
        {
            var handler = PropertyChanged;
            if (handler == null)
                return;

            if (task.IsFaulted)
            {
                Raise(handler, nameof(Exception), nameof(InnerException), nameof(ErrorMessage), nameof(IsFaulted));
            }

            Raise(handler, nameof(IsCompleted), nameof(IsNotCompleted));
        }

        private void Raise(PropertyChangedEventHandler handler, params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
