/*
 * Wraps a progress dialog and forwards every member to it; in addition, each time Value is set it
 * publishes the completed fraction on EventNotifier.
 */
using System;
using Utils.Wpf.Interfaces.Dialogs;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;

namespace Privenex.WpfUtils
{
    /// <summary>
    /// Wrapper class around <see cref="IProgressDialog"/> which provides notifications about the progress.
    /// </summary>
    public class ProgressWithNotification : IProgressDialog
    {
        private readonly IProgressDialog _progress;

        public ProgressWithNotification(IProgressDialog progress)
        {
            _progress = progress ?? throw new ArgumentNullException(nameof(progress));
        }

        public int Value
        {
            get => _progress.Value;
            set
            {
                _progress.Value = value;
                // Computes the fraction of the range in double: with Min 0, Max 200 and Value 50
                // it is 50/200 = 0.25. Min and Max are read after the value is forwarded, so set
                // them first. When Max equals Min, the division yields NaN or infinity rather than
                // throwing.
                EventNotifier.Publish(
                    new ProgressValueChangedNotification((value - (double)Min) / (Max - Min)));
            }
        }

        public string? Message
        {
            get => _progress.Message;
            set => _progress.Message = value;
        }

        public int Min
        {
            get => _progress.Min;
            set => _progress.Min = value;
        }

        public int Max
        {
            get => _progress.Max;
            set => _progress.Max = value;
        }

        public void Dispose()
        {
            _progress.Dispose();
        }
    }
}
