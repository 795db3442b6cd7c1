/*
 * Method-specific query typed on RecordedImagesInfoDto, which holds an image count and the AoIs; a
 * null method id throws ArgumentNullException.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using MediatR;
using System;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;
public class GetRecordedImagesInfo : IMethodSpecificRequest<RecordedImagesInfoDto>
{
    public GetRecordedImagesInfo(string methodId)
    {
        MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
    }

    public string MethodId { get; }
}
