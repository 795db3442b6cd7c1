using System;
using System.Text;
using System.Windows.Controls;
using Utils.Logger;

namespace ApiClient.UI
{
    /// <summary>
    /// Loggers that append their lines to a text box. While logging is postponed the lines are
    /// kept and appended with the next line written after it is re-enabled.
    /// </summary>
    public sealed class ControlLoggerFactory : ILoggerFactory
    {
        private readonly TextBox _textBox;
        private readonly Func<bool> _isPostponed;
        private readonly StringBuilder _pending = new StringBuilder();

        public ControlLoggerFactory(TextBox textBox, Func<bool> isPostponed)
        {
            _textBox = textBox ?? throw new ArgumentNullException(nameof(textBox));
            _isPostponed = isPostponed ?? throw new ArgumentNullException(nameof(isPostponed));
        }

        public ILogger Create(Type type) => new ControlLogger(this, type);

        private void Append(string line)
        {
            string text;
            lock (_pending)
            {
                _pending.AppendLine(line);
                if (_isPostponed())
                    return;
                text = _pending.ToString();
                _pending.Clear();
            }

            // Loggers are called from the client's threads too; the box is written on its own.
            _textBox.Dispatcher.BeginInvoke(new Action(() =>
            {
                _textBox.AppendText(text);
                _textBox.ScrollToEnd();
            }));
        }

        private sealed class ControlLogger : LoggerBase
        {
            private readonly ControlLoggerFactory _factory;

            public ControlLogger(ControlLoggerFactory factory, Type type) : base(type)
            {
                _factory = factory;
            }

            protected override void Write(string level, object message, Exception exception)
            {
                string line = $"{DateTime.Now:HH:mm:ss.fff} {level,-5} {Type?.Name}: {message}";
                if (exception != null)
                    line += Environment.NewLine + exception;
                _factory.Append(line);
            }
        }
    }
}
