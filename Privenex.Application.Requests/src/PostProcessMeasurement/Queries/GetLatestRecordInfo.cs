/*
 * Method-specific query typed on FileInfoDto for the latest record of a method; unlike
 * GetCurrentRecordInfo, it also carries a 3D flag.
 */
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetLatestRecordInfo : IMethodSpecificRequest<FileInfoDto>
{
    public GetLatestRecordInfo(string methodId, bool is3D)
    {
        MethodId = methodId;
        Is3D = is3D;
    }
    public string MethodId { get; }
    public bool Is3D { get; }
}
