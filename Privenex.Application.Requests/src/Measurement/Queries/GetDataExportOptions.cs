/*
 * Method-specific query for a method's DataExportOptionsDto. It carries only the method id, stored
 * without a null check.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetDataExportOptions : IMethodSpecificRequest<DataExportOptionsDto>
    {
        public GetDataExportOptions(string methodId)
        {
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
