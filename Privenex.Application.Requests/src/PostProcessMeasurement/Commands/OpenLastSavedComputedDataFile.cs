/*
 * Command with no response that opens the last saved computed data file for a method and record,
 * with a 3D flag; the names are stored unchecked.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
	public class OpenLastSavedComputedDataFile : IRequest
	{
		public OpenLastSavedComputedDataFile(string methodName, string recordName, bool is3d)
		{
			MethodName = methodName;
			RecordName = recordName;
			Is3d = is3d;
		}

		#region Properties

		public string MethodName { get; }
		public string RecordName { get; }
		public bool Is3d { get; }

		#endregion
	}
}
