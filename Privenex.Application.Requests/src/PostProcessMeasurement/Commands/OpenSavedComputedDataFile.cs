/*
 * Command with no response that opens the saved computed data file for a specific method, record
 * and dataset, with a 3D flag; all names are stored unchecked.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
	public class OpenSavedComputedDataFile : IRequest
	{
		public OpenSavedComputedDataFile(string methodName, string recordName, string datasetName, bool is3d)
		{
			MethodName = methodName;
			RecordName = recordName;
			DatasetName = datasetName;
			Is3d = is3d;
		}

		#region Properties

		public string MethodName { get; }
		public string RecordName { get; }
		public string DatasetName { get; }
		public bool Is3d { get; }

		#endregion
	}
}
