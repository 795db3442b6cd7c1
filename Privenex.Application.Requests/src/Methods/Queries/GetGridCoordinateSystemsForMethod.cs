/*
 * Method-specific query for the grid coordinate systems of one method, answered as a list of grid
 * point sets; the id is stored unchecked.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
	public class GetGridCoordinateSystemsForMethod : IMethodSpecificRequest<List<CoordinateGridPointsDto>>
	{
		public GetGridCoordinateSystemsForMethod(string methodId) => MethodId = methodId;

		#region Properties

		public string MethodId { get; }

		#endregion

	}
}
