/*
 * View model behind ProgressDialog, returned to callers as IProgressDialog. Its setters raise
 * PropertyChanged only when a value actually changes. Report writes Value, which must lie within
 * Min and Max. The cancel command signals the caller's CancellationTokenSource. Dispose closes the
 * shared host and then runs the closing callback from DialogService.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using JetBrains.Annotations;
using MaterialDesignThemes.Wpf;
using Prism.Commands;
using Utils.Wpf.Interfaces.Dialogs;


namespace Utils.Wpf.Ui.Dialogs.ViewModels;

using MD = MaterialDesignThemes.Wpf;

internal sealed class ProgressDialogViewModel : IProgressDialog
{
	private readonly MD.DialogHost _dialogHost;
	private readonly Action? _onClosing;
	private int _value;
	private bool _isIndeterminate;
	private string _message = null!;
	private int _min;
	private int _max;

	internal ProgressDialogViewModel(MD.DialogHost dialogHost, CancellationTokenSource? cts = null, Action? onClosing = null)
	{
		this._dialogHost = dialogHost ?? throw new ArgumentNullException(nameof(dialogHost));
		this._onClosing = onClosing;

		this.IsCancelButtonVisible = cts is not null;
		// CanExecute follows IsCancelButtonVisible, which is fixed at construction. Without a
		// token source the command is always disabled.
		this.CancelCommand = new DelegateCommand(() => cts?.Cancel(), () => this.IsCancelButtonVisible);

		// With the default range 0 to 100, Report(100) is accepted and Report(101) throws.
		this.Min = 0;
		this.Max = 100;
	}

	public string Message
	{
		get => this._message;
		set
		{
			if (this._message == value)
				return;

			this._message = value;
			this.OnPropertyChanged();
		}
	}

	public int Min
	{
		get => this._min;
		set
		{
			if (this._min == value)
				return;

			this._min = value;
			this.OnPropertyChanged();
		}
	}

	public int Max
	{
		get => this._max;
		set
		{
			if (this._max == value)
				return;

			this._max = value;
			this.OnPropertyChanged();
		}
	}

	public int Value
	{
		get => this._value;
		set
		{
			// The range check runs before the equality check, so an out-of-range value throws even
			// when it matches the stored value.
			if (value < this.Min || value > this.Max)
				throw new ArgumentOutOfRangeException(nameof(value));

			if (this._value == value)
				return;

			this._value = value;
			this.OnPropertyChanged();
		}
	}

	public bool IsIndeterminate
	{
		get => this._isIndeterminate;
		set
		{
			if (this._isIndeterminate == value)
				return;

			this._isIndeterminate = value;
			this.OnPropertyChanged();
		}
	}

	public bool IsCancelButtonVisible { get; }

	public ICommand CancelCommand { get; }

	public void Report(int value)
	{
		this.Value = value;
	}

	/// <summary>
	/// Closes and empties the host before the callback runs, so IsDialogOpen is cleared only after
	/// the host has closed.
	/// </summary>
	public void Dispose()
	{
		this._dialogHost.IsOpen = false;
		this._dialogHost.DialogContent = null;
		this._onClosing?.Invoke();
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// CallerMemberName fills in the name of the setter's property.
	/// </summary>
	[NotifyPropertyChangedInvocator]
	private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
	{
		this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
