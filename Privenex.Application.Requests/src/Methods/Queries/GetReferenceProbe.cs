/*
 * Method-specific query for one ReferenceProbeDto, identified by method id and probe id. Both ids
 * are required, and a null for either throws ArgumentNullException in the constructor.
 */
using System;
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetReferenceProbe : IMethodSpecificRequest<ReferenceProbeDto>
    {
        public string MethodId { get; }
        public string ProbeId { get; }

        public GetReferenceProbe(string methodId, string probeId)
        {
            MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
            ProbeId = probeId ?? throw new ArgumentNullException(nameof(probeId));
        }
    }
}
