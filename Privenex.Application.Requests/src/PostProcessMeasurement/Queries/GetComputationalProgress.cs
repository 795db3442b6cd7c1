/*
 * A data-free MediatR query whose handler replies with an integer.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries
{
    public class GetComputationalProgress : IRequest<int>
    {
        public GetComputationalProgress()
        {

        }
    }

}
