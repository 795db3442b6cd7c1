/*
 * Progress dialog view; InitializeComponent loads the XAML, then the progress view model is bound.
 */
using System.Windows.Controls;
using Utils.Wpf.Ui.Dialogs.ViewModels;


namespace Utils.Wpf.Ui.Dialogs.Views;

/// <summary>
/// Interaction logic for ProgressDialog.xaml
/// </summary>
public partial class ProgressDialog : UserControl
{
	internal ProgressDialog(ProgressDialogViewModel viewModel)
	{
		this.InitializeComponent();
		this.DataContext = viewModel;
	}
}
