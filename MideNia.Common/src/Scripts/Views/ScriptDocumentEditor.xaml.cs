/*
 * Hosts a RoslynPad C# editor for a ScriptDocumentViewModel. Each time the DataContext becomes a
 * view model, a new Roslyn host is built from that view model's imports, assembly references and
 * globals type, and a new editor is created and filled with its code. From then on every text
 * change is copied back to the view model's Code. On the first such change, a loading panel is
 * shown while the Roslyn assemblies load on a background thread. The control also runs the compile
 * command on F6 pressed anywhere in the parent window, formats the document on request, and can
 * redirect mouse-wheel input to the editor area.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MideNia.Common.Scripts.ViewModels;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Text;
using RoslynPad.Editor;
using RoslynPad.Roslyn;
using Utils.Logger;
using Brushes = System.Windows.Media.Brushes;

namespace MideNia.Common.Scripts.Views
{
    public partial class ScriptDocumentEditor
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ScriptDocumentEditor));
        /// <summary>
        /// Per-user temp folder that is passed to the editor's Initialize call as its working
        /// directory.
        /// </summary>
        private static readonly string RoslynWorkingDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Privenex", "roslyn");

        private ScriptDocumentViewModel _viewModel;
        private DocumentId _documentId;
        private RoslynHost _roslynHost;
        private RoslynCodeEditor _codeEditor;
        private Window _parentWindow;
        private readonly System.Windows.Media.DrawingImage _bulbIcon;
        /// <summary>
        /// Stays true until the first editor has been built, so the loading panel and the assembly
        /// preload happen only once.
        /// </summary>
        private bool _firstLoad = true;

        /// <summary>
        /// Defaults to false. When true, OnPreviewMouseWheel takes over wheel input and raises it
        /// again from the Editor host.
        /// </summary>
        public static readonly DependencyProperty SuppressMouseWheelEventProperty =
            DependencyProperty.Register(nameof(SuppressMouseWheelEvent), typeof(bool), typeof(ScriptDocumentEditor),
                new PropertyMetadata(false));

        public ScriptDocumentEditor()
        {
            InitializeComponent();
            _bulbIcon = (System.Windows.Media.DrawingImage)FindResource("Bulb");
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            PreviewMouseWheel += OnPreviewMouseWheel;
        }

        public bool SuppressMouseWheelEvent
        {
            get => (bool)GetValue(SuppressMouseWheelEventProperty);
            set => SetValue(SuppressMouseWheelEventProperty, value);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Throws if the control is not inside a Window. The handler is attached to the window,
            // so F6 works even when focus is outside the editor. Unloaded removes it, which keeps
            // repeated Loaded events from stacking handlers.
            _parentWindow = Window.GetWindow(this) ?? throw new InvalidOperationException("Window should be assigned.");
            _parentWindow.KeyDown += ParentWindow_OnKeyDown;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_parentWindow != null)
            {
                _parentWindow.KeyDown -= ParentWindow_OnKeyDown;
            }
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Already-handled events are skipped. The forwarded event is MouseWheel, not
            // PreviewMouseWheel, so it never comes back into this handler.
            if (e.Handled || !SuppressMouseWheelEvent)
            {
                return;
            }
            // Marking the preview handled also stops the paired bubbling MouseWheel event. The
            // only one that continues is the copy that starts at Editor, with the same device,
            // timestamp and delta.
            e.Handled = true;
            var forwardEvt = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = MouseWheelEvent,
                Source = sender
            };
            Editor.RaiseEvent(forwardEvt);
        }

        private async void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null or other DataContext is ignored, and the current editor stays in place.
            if (DataContext is not ScriptDocumentViewModel viewModel)
            {
                return;
            }

            if (_firstLoad)
            {
                CodeEditorGrid.Visibility = Visibility.Collapsed;
                LoadingEditorStackPanel.Visibility = Visibility.Visible;
                // The preload runs off the UI thread. Resuming on the UI thread is required
                // because the panels and the editor below are WPF objects.
                await LoadRequiredDllAsync().ConfigureAwait(true);
            }
            // Detaches the old editor's TextChanged before _viewModel is replaced, so the old
            // editor cannot write into the new view model.
            ReleaseEditor();
            _viewModel = viewModel;
            _roslynHost = CreateRoslynHost(_viewModel);
            _codeEditor = CreateEditor();
            this.Editor.Content = _codeEditor;

            // The returned DocumentId is what FormatDocument_OnClick uses to get the document back
            // from the host. TextChanged is subscribed only after the initial code has been handed
            // over.
            _documentId = _codeEditor.Initialize(_roslynHost, new ClassificationHighlightColors(),
                RoslynWorkingDirectory, _viewModel.Code);
            _codeEditor.TextChanged += Editor_OnTextChanged;
            if (_firstLoad)
            {
                LoadingEditorStackPanel.Visibility = Visibility.Collapsed;
                CodeEditorGrid.Visibility = Visibility.Visible;
                _firstLoad = false;
            }
        }

        /// <summary>
        /// Any load failure is logged and swallowed, and the editor is still created afterwards.
        /// </summary>
        private static async Task LoadRequiredDllAsync()
        {
            try
            {
                await Task.Run(() =>
                {
                    Assembly.Load("Microsoft.CodeAnalysis.CSharp");
                    Assembly.Load("Microsoft.CodeAnalysis.CSharp.Features");
                    Assembly.Load("Microsoft.CodeAnalysis.CSharp.Workspaces");
                    Assembly.Load("Microsoft.CodeAnalysis.Scripting");
                    Assembly.Load("Microsoft.CodeAnalysis.Features");
                    Assembly.Load("RoslynPad.Roslyn.Windows");
                    Assembly.Load("RoslynPad.Editor.Windows");
                }).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot load requested assemblies.", ex);
            }
        }

        private static RoslynHost CreateRoslynHost(ScriptDocumentViewModel viewModel)
        {
            // The two RoslynPad Windows assemblies go to the host together with the default
            // namespace references, extended by the view model's imports and assembly references.
            var host = new CustomRoslynHost(new[]
                {
                    Assembly.Load("RoslynPad.Roslyn.Windows"),
                    Assembly.Load("RoslynPad.Editor.Windows")
                },
                RoslynHostReferences.NamespaceDefault.With(
                    null,
                    viewModel.Imports,
                    viewModel.AssemblyReferences),
                null
            );
            // GlobalsType is copied onto the host after construction, not passed to the
            // constructor.
            host.GlobalsType = viewModel.GlobalsType;
            return host;
        }

        private RoslynCodeEditor CreateEditor()
        {
            var editor = new RoslynCodeEditor
            {
                HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                ContextActionsIcon = _bulbIcon,
                FontFamily = new System.Windows.Media.FontFamily("Consolas")
            };
            return editor;
        }

        /// <summary>
        /// Drops only the text handler and the host reference. _codeEditor and _documentId are
        /// overwritten right after this by OnDataContextChanged.
        /// </summary>
        private void ReleaseEditor()
        {
            if (_codeEditor != null)
            {
                _codeEditor.TextChanged -= Editor_OnTextChanged;
            }
            _roslynHost = null;
        }

        private async void FormatDocument_OnClick(object sender, RoutedEventArgs e)
        {
            // Does nothing until an editor and its document exist.
            if (_roslynHost == null || _documentId == null)
            {
                return;
            }

            var document = _roslynHost.GetDocument(_documentId);
            // After ConfigureAwait(true) the update below runs on the UI thread.
            var formatted = await Formatter.FormatAsync(document).ConfigureAwait(true);
            // The Roslyn-formatted document is written back through the host, which keeps it as
            // the current version of the document.
            _roslynHost.UpdateDocument(formatted);
        }

        private void Editor_OnTextChanged(object sender, EventArgs e)
        {
            // The whole text is copied on every change, not a diff.
            if (_viewModel == null || _codeEditor == null)
            {
                return;
            }
            _viewModel.Code = _codeEditor.Text;
        }
        
        private void ParentWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F6)
            {
                // A missing view model counts as not executable, through the ?? false.
                if (_viewModel?.TryCompileCommand.CanExecute(null) ?? false)
                {
                    _viewModel.TryCompileCommand.Execute(null);
                }
            }
        }
    }
}
