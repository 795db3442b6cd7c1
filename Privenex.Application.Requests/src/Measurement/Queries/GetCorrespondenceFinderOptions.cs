/*
 * Method-specific query for a method's correspondence finder options, answered with
 * CorrespondenceFinderOptionsDto. The method id is stored without a null check.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetCorrespondenceFinderOptions : IMethodSpecificRequest<CorrespondenceFinderOptionsDto>
    {
        public GetCorrespondenceFinderOptions(string methodId)
        {
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
