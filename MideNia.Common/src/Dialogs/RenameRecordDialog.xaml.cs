/*
 * Code-behind for the rename view; once loaded, it selects all text in the name box so that typing
 * replaces the current name.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Common.Dialogs
{
    /// <summary>
    /// Interaction logic for RenameRecordDialog.xaml
    /// </summary>
    public partial class RenameRecordDialog : UserControl
    {
        public RenameRecordDialog()
        {
            InitializeComponent();

            Loaded += (s, e) =>
            {
                this.TextBox.SelectAll();
            };
        }
    }
}
