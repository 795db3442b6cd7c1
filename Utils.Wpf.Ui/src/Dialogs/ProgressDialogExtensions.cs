using System.Threading;
using Utils.Wpf.Interfaces.Dialogs;

namespace Utils.Wpf.Ui.Dialogs;

public static class ProgressDialogExtensions
{
	/// <summary>
	/// Shows a progress dialog; when cancellable, its Cancel button closes the dialog while the work goes on. The dialog
	/// closes once, whether by Cancel or by disposing the result.
	/// </summary>
	public static IProgressDialog ShowProgressDialog(this IDialogService dialogService, string message, bool cancellable, bool isIndeterminate = true)
	{
		if (!cancellable)
			return dialogService.ShowProgressDialog(message, isIndeterminate);

		var cts = new CancellationTokenSource();
		var dialog = new CloseOnceProgressDialog(dialogService.ShowProgressDialog(message, isIndeterminate, cts));
		cts.Token.Register(dialog.Dispose);
		return dialog;
	}

	private sealed class CloseOnceProgressDialog : IProgressDialog
	{
		private readonly IProgressDialog _inner;
		private int _isClosed;

		public CloseOnceProgressDialog(IProgressDialog inner) => _inner = inner;

		public int Value { get => _inner.Value; set => _inner.Value = value; }

		public string? Message { get => _inner.Message; set => _inner.Message = value; }

		public int Min { get => _inner.Min; set => _inner.Min = value; }

		public int Max { get => _inner.Max; set => _inner.Max = value; }

		public void Dispose()
		{
			if (Interlocked.Exchange(ref _isClosed, 1) == 0)
				_inner.Dispose();
		}
	}
}
