// Stand-in for RoslynPad.Editor, which no registry here serves: the script editor, a text editor whose text is kept in step with its Roslyn document (no colouring, completion or code actions).
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using RoslynPad.Roslyn;

namespace RoslynPad.Editor
{
    public interface IClassificationHighlightColors
    {
    }

    public class ClassificationHighlightColors : IClassificationHighlightColors
    {
    }

    public class RoslynCodeEditor : TextEditor
    {
        private RoslynHost _host;
        private DocumentId _documentId;
        private bool _isUpdatingFromHost;

        public ImageSource ContextActionsIcon { get; set; }

        /// <summary>
        /// Shows documentText and adds it to the host as a new document, which follows every edit from then on.
        /// </summary>
        public DocumentId Initialize(RoslynHost roslynHost, IClassificationHighlightColors highlightColors, string workingDirectory, string documentText)
        {
            _host = roslynHost;
            Text = documentText ?? string.Empty;
            _documentId = roslynHost.AddDocument(new DocumentCreationArgs(Text, workingDirectory, OnHostTextUpdated));
            TextChanged += (s, e) =>
            {
                if (!_isUpdatingFromHost)
                    _host.UpdateDocument(_host.GetDocument(_documentId).WithText(SourceText.From(Text)));
            };
            return _documentId;
        }

        private void OnHostTextUpdated(SourceText text)
        {
            var newText = text.ToString();
            if (newText == Text)
                return;

            // The host may update the document from a worker thread (for example after formatting).
            Dispatcher.Invoke(() =>
            {
                _isUpdatingFromHost = true;
                Text = newText;
                _isUpdatingFromHost = false;
            });
        }
    }
}
