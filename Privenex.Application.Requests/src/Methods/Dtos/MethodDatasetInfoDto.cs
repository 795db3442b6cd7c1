/*
 * Mutable holder for a dataset name.
 */
namespace Privenex.Application.Requests.Methods.Dtos
{
	public class MethodDatasetInfoDto
	{
		#region Properties

		public string DatasetName { get; set;}

		#endregion
	}
}
