/*
 * A MediatR query with no data, whose handler answers with a single boolean, so any two instances
 * ask the same thing.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries
{
    public class GetCanOpenResultsExternally : IRequest<bool>
    {
        public GetCanOpenResultsExternally()
        {

        }
    }

}
