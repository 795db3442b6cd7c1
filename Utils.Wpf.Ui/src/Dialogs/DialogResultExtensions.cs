/*
 * Maps a DialogResult to a yes or no answer. Ok and Yes count as affirmative, Cancel and No as
 * negative. IsNegative is the inverse.
 */
using System;


namespace Utils.Wpf.Ui.Dialogs;

public static class DialogResultExtensions
{
	public static bool IsAffirmative(this DialogResult dialogResult)
	{
		switch (dialogResult)
		{
			case DialogResult.Ok:
			case DialogResult.Yes:
				return true;

			case DialogResult.Cancel:
			case DialogResult.No:
				return false;

			// None, CustomAction and any unnamed value throw, and IsNegative throws for them too
			// because it calls IsAffirmative.
			case DialogResult.None:
			case DialogResult.CustomAction:
			default:
				throw new ArgumentOutOfRangeException(nameof(dialogResult), "Unspecified dialog result.");
		}
	}

	public static bool IsNegative(this DialogResult dialogResult) => !dialogResult.IsAffirmative();
}
