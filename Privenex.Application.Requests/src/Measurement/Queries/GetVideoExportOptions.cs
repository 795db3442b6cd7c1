/*
 * Method-specific query for a method's VideoExportOptionsDto. It carries only the method id,
 * stored without a null check.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetVideoExportOptions : IMethodSpecificRequest<VideoExportOptionsDto>
    {
        public GetVideoExportOptions(string methodId)
        {
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
