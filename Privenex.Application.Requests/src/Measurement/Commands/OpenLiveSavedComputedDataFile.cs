/*
 * Command with no response that names a method, unchecked, whose live saved computed data file is
 * to be opened.
 */
using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands
{
	public class OpenLiveSavedComputedDataFile : IRequest
	{
		public OpenLiveSavedComputedDataFile(string methodName)
		{
			MethodName = methodName;
		}

		#region Properties

		public string MethodName { get; }

		#endregion
	}
}
