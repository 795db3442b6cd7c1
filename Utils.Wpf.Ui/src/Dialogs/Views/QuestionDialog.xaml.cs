/*
 * Question dialog view; InitializeComponent loads the XAML, then the question view model is bound.
 */
using System.Windows.Controls;
using Utils.Wpf.Ui.Dialogs.ViewModels;


namespace Utils.Wpf.Ui.Dialogs.Views;

/// <summary>
/// Interaction logic for QuestionDialog.xaml
/// </summary>
public partial class QuestionDialog : UserControl
{
	internal QuestionDialog(QuestionDialogViewModel viewModel)
	{
		this.InitializeComponent();
		this.DataContext = viewModel;
	}
}
