/*
 * Method-specific command that deletes the saved computed data for a method, record and dataset,
 * with a 3D flag. None of the strings is checked, so empty or null values reach the handler
 * unchanged.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Commands;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
	public class DeleteSavedComputedData : IMethodSpecificRequest
	{
		public DeleteSavedComputedData
			(string methodId, string recordName, string datasetName, bool is3D)
		{
			MethodId = methodId;
			RecordName = recordName;
			DatasetName = datasetName;
			Is3D = is3D;
		}

		#region Properties

		public string MethodId { get; }
		public string RecordName { get; }
		public string DatasetName { get; }
		public bool Is3D { get; }

		#endregion
	}
}
