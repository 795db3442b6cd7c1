/*
 * Looks up one reference probe by id on the open method and returns it as a DTO through the
 * reference probes assembler. It returns null when the method is not open or has no probe with
 * that id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;
using MediatR;
using Privenex.Application.Requests.Methods.Queries;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Queries
{
    public class GetReferenceProbeHandler : IQueueableRequestHandler<GetReferenceProbe, ReferenceProbeDto>
    {
        private readonly IDomainApp _app;

        public GetReferenceProbeHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<ReferenceProbeDto> Handle(GetReferenceProbe request, CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out var method))
                return Task.FromResult((ReferenceProbeDto)null);

            // SingleOrDefault throws if two probes share the requested id, so duplicate ids fail
            // rather than one being picked; no match gives null, which is returned as a null DTO.
            var refProbe = method.Probes.SingleOrDefault(p => p.Id == request.ProbeId);
            if (refProbe is null)
                return Task.FromResult((ReferenceProbeDto)null);

            return Task.FromResult(ReferenceProbesAssembler.ReferenceProbeToDto(refProbe));
        }
    }
}
