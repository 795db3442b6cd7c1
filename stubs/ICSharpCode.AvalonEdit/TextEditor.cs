// Stand-in for AvalonEdit, which no registry here serves: a plain multi-line text box in place of the code editor (no syntax colouring or folding).
using System;
using System.Windows;
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        private readonly TextBox _textBox = new TextBox
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            TextWrapping = TextWrapping.NoWrap
        };

        public TextEditor()
        {
            Content = _textBox;
            _textBox.TextChanged += (s, e) => TextChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler TextChanged;

        public string Text
        {
            get => _textBox.Text;
            set => _textBox.Text = value;
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => _textBox.HorizontalScrollBarVisibility;
            set => _textBox.HorizontalScrollBarVisibility = value;
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => _textBox.VerticalScrollBarVisibility;
            set => _textBox.VerticalScrollBarVisibility = value;
        }
    }
}
