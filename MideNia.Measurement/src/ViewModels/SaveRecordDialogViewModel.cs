using MideNia.Common.Dialogs.ViewModels;
using System.Collections.Generic;

namespace MideNia.Measurement.ViewModels
{
	/// <summary>
	/// Dialog view model capable of experiment record name validation.
	/// </summary>
	public class SaveRecordDialogViewModel : RenameRecordDialogVm
	{
		#region Constructors
		/// <inheritdoc />
		public SaveRecordDialogViewModel(string recordName, IReadOnlyList<string> availableRecordNames)
			: base(recordName, availableRecordNames)
		{ }
		#endregion
	}
}
