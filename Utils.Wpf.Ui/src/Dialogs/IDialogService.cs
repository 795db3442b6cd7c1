/*
 * Declares the dialog contract on top of the base IDialogService it extends. Question, info and
 * custom dialogs are awaited as tasks, and questions and custom dialogs yield a DialogResult.
 * Directory, open-file and save-file pickers return their result objects directly. The question
 * and info calls come in pairs, one of which takes an explicit IDialogHost.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace Utils.Wpf.Ui.Dialogs;

public interface IDialogService : Interfaces.Dialogs.IDialogService
{
	void RegisterDialogHost(IDialogHost dialogHost);
	Task<DialogResult> ShowQuestion(string title, string message, QuestionDialogSettings? questionDialogSettings = null);
	Task<DialogResult> ShowQuestion(IDialogHost dialogHost, string title, string message, QuestionDialogSettings? questionDialogSettings = null);
	Task ShowInfo(string title, string message, DialogSettings? dialogSettings = null);
	Task ShowInfo(IDialogHost dialogHost, string title, string message, DialogSettings? dialogSettings = null);
	Task<DialogResult> ShowCustomDialog(ICustomDialogViewModel viewModel, DialogSettings? dialogSettings = null);
	OpenDirectoryDialogResult ShowOpenDirectoryDialog(OpenDirectoryDialogSettings? dialogSettings = null);
	FileDialogResult ShowOpenFileDialog(OpenFileDialogSettings? dialogSettings = null);
	FileDialogResult ShowSaveFileDialog(SaveFileDialogSettings? dialogSettings = null);
	/// <summary>
	/// Returns an IProgressDialog handle rather than a task; the cancellation source and closing
	/// callback are optional.
	/// </summary>
	IProgressDialog ShowProgressDialog(string message, bool isIndeterminate = true, CancellationTokenSource? cts = null, Action? onClosing = null);
}
