/*
 * Shows dialogs inside one registered MaterialDesign DialogHost and picks files and folders
 * through Ookii Vista dialogs. RegisterDialogHost must run before any host-based call that takes
 * no host argument. Info, question and custom dialogs go through RunDialogSession, which rejects a
 * second dialog and keeps IsDialogOpen set while the dialog task is awaited. Their boxed host
 * result is unboxed to DialogResult, and null becomes None. The progress dialog opens the host
 * directly and returns its view model; disposing that view model closes the host and clears the
 * flag. The file and folder pickers are synchronous and do not use the host.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MaterialDesignThemes.Wpf;
using Ookii.Dialogs.Wpf;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using Utils.Wpf.Ui.Dialogs.Views;


namespace Utils.Wpf.Ui.Dialogs;

using MD = MaterialDesignThemes.Wpf;

public class DialogService : IDialogService
{
	/// <summary>
	/// Guards _isDialogOpen and the check-then-open step on the host, so two callers cannot both
	/// pass the "host not open" test.
	/// </summary>
	private readonly object _lockObject = new();
	/// <summary>
	/// Stays null until RegisterDialogHost runs; until then the host-based calls that take no host
	/// argument throw InvalidOperationException.
	/// </summary>
	private MD.DialogHost? _dialogHost;
	private bool _isDialogOpen;

	public bool IsDialogOpen
	{
		get
		{
			lock (this._lockObject)
				return this._isDialogOpen;
		}
		private set
		{
			lock (this._lockObject)
				this._isDialogOpen = value;
		}
	}

	public void RegisterDialogHost(IDialogHost dialogHost)
	{
		if (dialogHost is null)
			throw new ArgumentNullException(nameof(dialogHost));

		// Only a MaterialDesign DialogHost, or a subclass such as this library's DialogHost, is
		// accepted.
		if (dialogHost is not MD.DialogHost mdDialogHost)
			throw new ArgumentException("DialogHost expected.");

		this._dialogHost = mdDialogHost;
	}

	public Task<DialogResult> ShowQuestion(string title, string message, QuestionDialogSettings? questionDialogSettings = null)
	{
		// The host returns an object; casting it to DialogResult? turns a null result into
		// DialogResult.None.
		return RunDialogSession(() => ShowQuestion(this._dialogHost, title, message, questionDialogSettings))
			.ContinueWith(t => (DialogResult?) t.Result ?? DialogResult.None);
	}

	/// <summary>
	/// Uses the given host directly, without the single-dialog check or the IsDialogOpen flag.
	/// </summary>
	public Task<DialogResult> ShowQuestion(IDialogHost dialogHost, string title, string message, QuestionDialogSettings? questionDialogSettings = null)
	{
		if (dialogHost is null)
			throw new ArgumentNullException(nameof(dialogHost));

		if (dialogHost is not MD.DialogHost mdDialogHost)
			throw new ArgumentException("DialogHost expected.", nameof(dialogHost));

		return ShowQuestion(mdDialogHost, title, message, questionDialogSettings)
			.ContinueWith(t => (DialogResult?) t.Result ?? DialogResult.None);
	}

	public async Task ShowInfo(string title, string message, DialogSettings? dialogSettings = null)
	{
		// ConfigureAwait(true) resumes on the captured context, normally the UI thread.
		await RunDialogSession(() => ShowInfo(this._dialogHost, title, message, dialogSettings)).ConfigureAwait(true);
	}

	public Task ShowInfo(IDialogHost dialogHost, string title, string message, DialogSettings? dialogSettings = null)
	{
		if (dialogHost is null)
			throw new ArgumentNullException(nameof(dialogHost));

		if (dialogHost is not MD.DialogHost mdDialogHost)
			throw new ArgumentException("DialogHost expected.", nameof(dialogHost));

		return ShowInfo(mdDialogHost, title, message, dialogSettings);
	}

	public async Task<DialogResult> ShowCustomDialog(ICustomDialogViewModel viewModel, DialogSettings? dialogSettings = null)
	{
		var result = await RunDialogSession(() =>
		{
			var settings = dialogSettings ?? new DialogSettings();
			var vm = new CustomDialogViewModel(viewModel, settings);
			var dialog = new CustomDialog(vm);
			// Passing OnDialogClosing as the closing handler lets the custom content veto closing.
			return MD.DialogHostEx.ShowDialog(this._dialogHost, dialog, vm.OnDialogClosing);
		}).ConfigureAwait(true);

		return (DialogResult?) result ?? DialogResult.None;
	}

	public OpenDirectoryDialogResult ShowOpenDirectoryDialog(OpenDirectoryDialogSettings? dialogSettings = null)
	{
		var dialog = new VistaFolderBrowserDialog();
		if (dialogSettings is not null)
		{
			dialog.SelectedPath = dialogSettings.GetVistaFileDialogInitialDirectory();
			dialog.ShowNewFolderButton = dialogSettings.CreateNewDirectoryEnabled;
		}

		// ShowDialog returns bool?. Both false and null give a canceled result with no directory.
		if (!dialog.ShowDialog() ?? true)
			return new OpenDirectoryDialogResult(true, null);

		var dirInfo = new DirectoryInfo(dialog.SelectedPath);
		return new OpenDirectoryDialogResult(false, dirInfo);
	}

	public FileDialogResult ShowOpenFileDialog(OpenFileDialogSettings? dialogSettings = null)
	{
		var dialog = new VistaOpenFileDialog();
		if (dialogSettings is not null)
		{
			// The initial directory goes into FileName; GetVistaFileDialogInitialDirectory has
			// already added a trailing separator.
			dialog.FileName = dialogSettings.GetVistaFileDialogInitialDirectory();
			dialog.Filter = dialogSettings.Filters;
		}

		if (!dialog.ShowDialog() ?? true)
			return new FileDialogResult(true, null);

		var fileInfo = new FileInfo(dialog.FileName);
		return new FileDialogResult(false, fileInfo);
	}

	public FileDialogResult ShowSaveFileDialog(SaveFileDialogSettings? dialogSettings = null)
	{
		var dialog = new VistaSaveFileDialog();

		if (dialogSettings is not null)
		{
			// For example, InitialDirectory "C:\Data" and InitialFile "a.txt" give
			// "C:\Data\a.txt"; an empty directory leaves just "a.txt".
			var initialFileName = dialogSettings.GetVistaFileDialogInitialDirectory();
			if (!string.IsNullOrEmpty(dialogSettings.InitialFile))
				initialFileName = Path.Combine(initialFileName, dialogSettings.InitialFile);
			dialog.FileName = initialFileName;

			dialog.Filter = dialogSettings.Filters;

			// AddExtension and DefaultExt are set only when a default extension is given.
			if (!string.IsNullOrEmpty(dialogSettings.DefaultExtension))
			{
				dialog.AddExtension = true;
				dialog.DefaultExt = dialogSettings.DefaultExtension;
			}
		}
		var result = dialog.ShowDialog();
		if (!result ?? true)
			return new FileDialogResult(true, null);

		var fileInfo = new FileInfo(dialog.FileName);
		return new FileDialogResult(false, fileInfo);
	}

	/// <summary>
	/// Does the same checks as RunDialogSession but returns at once without awaiting. IsDialogOpen
	/// is cleared only when the returned view model is disposed.
	/// </summary>
	public IProgressDialog ShowProgressDialog(string message, bool isIndeterminate = true, CancellationTokenSource? cts = null, Action? onClosing = null)
	{
		lock (this._lockObject)
		{
			if (this._dialogHost is null)
				throw new InvalidOperationException("RegisterDialogHost must be called first.");

			if (this._dialogHost.IsOpen)
				throw new InvalidOperationException("Multiple dialogs are not allowed.");

			this.IsDialogOpen = true;
		}

		// Runs the caller's callback first and then clears IsDialogOpen. The view model calls it
		// from Dispose.
		void OnClosing()
		{
			onClosing?.Invoke();

			lock (this._lockObject)
				this.IsDialogOpen = false;
		}

		var vm = new ProgressDialogViewModel(this._dialogHost, cts, OnClosing)
		{
			Message = message,
			IsIndeterminate = isIndeterminate
		};

		var dialog = new ProgressDialog(vm);

		// Setting the content and IsOpen directly, instead of calling DialogHostEx.ShowDialog,
		// leaves nothing to await.
		this._dialogHost.DialogContent = dialog;
		this._dialogHost.IsOpen = true;

		return vm;
	}

	private static Task<object?> ShowInfo(MD.DialogHost dialogHost, string title, string message, DialogSettings? dialogSettings = null)
	{
		var dialog = new InfoDialog(new DialogViewModel(dialogSettings ?? new DialogSettings(), title, message));

		return MD.DialogHostEx.ShowDialog(dialogHost, dialog);
	}

	private static Task<object?> ShowQuestion(MD.DialogHost dialogHost, string title, string message, QuestionDialogSettings? questionDialogSettings = null)
	{
		var dialog = new QuestionDialog(new QuestionDialogViewModel(questionDialogSettings ?? new QuestionDialogSettings(), title, message));

		return MD.DialogHostEx.ShowDialog(dialogHost, dialog);
	}

	/// <summary>
	/// Wraps one dialog: checks registration and that the host is closed, sets IsDialogOpen, awaits
	/// the dialog and then clears the flag.
	/// </summary>
	private async Task<T?> RunDialogSession<T>(Func<Task<T?>> dialogSession) where T : class
	{
		lock (this._lockObject)
		{
			if (this._dialogHost is null)
				throw new InvalidOperationException("RegisterDialogHost must be called first.");

			if (this._dialogHost.IsOpen)
				throw new InvalidOperationException("Multiple dialogs are not allowed.");

			this.IsDialogOpen = true;
		}

		// The lock is released before this await and taken again afterwards.
		var result = await dialogSession.Invoke().ConfigureAwait(true);

		lock (this._lockObject)
			this.IsDialogOpen = false;

		return result;
	}
}
