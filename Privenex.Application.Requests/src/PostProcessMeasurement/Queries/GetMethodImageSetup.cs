/*
 * Method-specific query typed on MethodBasicImageSetupDto; the constructor stores its
 * associatedMethodId argument as MethodId.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetMethodImageSetup : IMethodSpecificRequest <MethodBasicImageSetupDto>
{
    public GetMethodImageSetup(string associatedMethodId)
    {
        MethodId = associatedMethodId;
    }

    public string MethodId { get; }
}
