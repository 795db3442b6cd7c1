/*
 * Pairs a plain view with a view model that holds editable text plus title, info, warning and hint
 * strings, each with a default. Closing is never blocked, so no validation happens here.
 */
using System.Windows.Controls;
using Privenex.Application.Requests.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs
{
    /// <summary>
    /// Interaction logic for TextEditDialog.xaml
    /// </summary>
    public partial class TextEditDialog : UserControl
    {
        public TextEditDialog()
        {
            InitializeComponent();
        }
    }

    public class TextEditDialogViewModel : ITextEditDialogViewModel, ICustomDialogViewModel
    {
        public string Text { get; set; }

        /// <summary>
        /// Explicit interface implementations: these custom close button settings are reachable
        /// only through ICustomDialogViewModel and are just stored.
        /// </summary>
        bool ICustomDialogViewModel.ShowCustomCloseButton { get; set; }

        string ICustomDialogViewModel.CustomCloseButtonText { get; set; }

        /// <summary>
        /// Every result is accepted, including positive ones with empty Text.
        /// </summary>
        public bool OnClosing(DialogResult result)
        {
            return true;
        }

        public string Title { get; set; } = "Edit Text";

        public string Info { get; set; } = "";

        public string Warning { get; set; } = "";

        public string Hint { get; set; } = "Text to Edit";
    }
}
