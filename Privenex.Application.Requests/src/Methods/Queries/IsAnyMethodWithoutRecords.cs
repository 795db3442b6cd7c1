/*
 * Yes-or-no query over either 3D or 2D methods, chosen by Is3D.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
	public class IsAnyMethodWithoutRecords : IRequest<bool>
	{
		public IsAnyMethodWithoutRecords(bool is3D) => Is3D = is3D;

		#region Properties

		public bool Is3D { get; }

		#endregion

	}
}
