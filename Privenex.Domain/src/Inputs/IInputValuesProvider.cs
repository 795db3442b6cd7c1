using Privenex.Domain.Common;
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Inputs
{
	/// <summary>
	/// Provider of values, such as temperature or pressure.
	/// </summary>
	public interface IInputValuesProvider: IValuesProvider
	{
		/// <summary>
		/// Clears last values.
		/// </summary>
		void ClearLastValues();

		/// <summary>
		/// Path of input values data file.
		/// </summary>
		string InputDataFilePath { get; }
	}
}
