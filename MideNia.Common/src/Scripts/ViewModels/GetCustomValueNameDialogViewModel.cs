/*
 * Checks the name a user enters for a new custom value before its dialog may close. The dialog
 * host calls OnClosing with the result. An affirmative close trims the name and checks it against
 * the existing names. A failed check stores its message in Error and keeps the dialog open. The
 * PropertyChanged attribute raises change notifications, so bound views see each new Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MideNia.Common.Resources;

using PropertyChanged;

using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Scripts.ViewModels {
	[AddINotifyPropertyChangedInterface]
	public class GetCustomValueNameDialogViewModel : ICustomDialogViewModel {
		private readonly IReadOnlyList<string> _existingNames;

		public GetCustomValueNameDialogViewModel(string dialogTitle, IReadOnlyList<string> existingNames) {
			DialogTitle = dialogTitle ?? throw new ArgumentNullException(nameof(dialogTitle));
			_existingNames = existingNames ?? throw new ArgumentNullException(nameof(existingNames));
		}

		public string DialogTitle { get; }
		public string CustomValueName { get; set; }
		public string Unit { get; set; } = string.Empty;
		public bool? IsMethodSpecific { get; set; } = false;
		public string Error { get; private set; }

		bool ICustomDialogViewModel.ShowCustomCloseButton { get; set; }
		string ICustomDialogViewModel.CustomCloseButtonText { get; set; }
		public IDialogHost DialogHost { get; set; }

		/// <summary>
		/// Returning true lets the dialog close, and returning false keeps it open.
		/// </summary>
		public bool OnClosing(DialogResult result) {
			if (!result.IsAffirmative())
				return true;

			CustomValueName = CustomValueName?.Trim();

			Error = Validate();
			return Error == null;
		}

		private string Validate() {
			if (string.IsNullOrEmpty(CustomValueName))
				return Strings.CustomValueNameIsEmpty;

			// The check ignores case, so "Speed" collides with an existing "speed". Trimming first
			// means " speed " also collides.
			return !_existingNames.Contains(CustomValueName, StringComparer.OrdinalIgnoreCase) ? null : Strings.CustomValueNameAlreadyExists;
		}
	}
}
