/*
 * Method-specific query for the method's current IDisplayCoordinatesMapper. It carries only the
 * method id, stored without a null check.
 */
using GalriNor.Types.Calibration;
using MediatR;

using Privenex.Application.Requests.Common.Requests;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetCurrentCoordinatesMapper : IMethodSpecificRequest<IDisplayCoordinatesMapper>
    {
        public GetCurrentCoordinatesMapper(string methodId)
        {
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
