/*
 * Method-specific query typed on FileInfoDto that carries only the method id and asks about the
 * current record.
 */
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetCurrentRecordInfo : IMethodSpecificRequest<FileInfoDto>
{
    public GetCurrentRecordInfo(string methodId)
    {
        MethodId = methodId;
    }
    public string MethodId { get; }
}
