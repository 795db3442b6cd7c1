/*
 * Method-scoped query returning the coordinate systems of the given method as point DTOs; only the
 * method id is passed, without a null check.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Common.Requests;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetCoordinateSystemsForMethod : IMethodSpecificRequest<List<CoordinateSystemPointsDto>>
    {
        public GetCoordinateSystemsForMethod(string methodId)
        {
            MethodId = methodId;
        }
        public string MethodId { get; }
    }
}
