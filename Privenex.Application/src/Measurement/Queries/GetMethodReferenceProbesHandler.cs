using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Probes.Reference;
using Utility.QueueableRequest;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Measurement.Queries {
/// <summary>
/// Handler for a query that returns reference probes from a method
/// </summary>
public class GetMethodReferenceProbesHandler : IQueueableRequestHandler<GetMethodReferenceProbes, ReferenceProbesDto> {
    private readonly IDomainApp _app;

    /// <summary>
    /// Constructor
    /// </summary>
    public GetMethodReferenceProbesHandler(IDomainApp app) {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    /// <inheritdoc />
    public Task<ReferenceProbesDto> Handle(GetMethodReferenceProbes request, CancellationToken cancellationToken) {
        // Unlike the status queries, a missing method gives a null result rather than an
        // exception, so callers must handle null.
        if (!request.TryGetMethodIdentity(_app, out var method)) {
            return Task.FromResult<ReferenceProbesDto>(null);
        }

        var dto = new ReferenceProbesDto();
        var inputProbes = method.Probes;
        // Each probe is converted to a DTO and sorted into a list by bridator DTO type. Each cast
        // relies on the assembler producing the concrete class that matches the Type.
        foreach (var domainProbe in inputProbes) {
            var probeDto = ReferenceProbesAssembler.ReferenceProbeToDto(domainProbe);
            switch (probeDto.Type) {
                case ProbeTypeDto.TorsionLine:
                    dto.TorsionLines.Add((ReferenceTorsionLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.CrackProbe:
                    dto.CrackProbes.Add((ReferenceCrackProbeDto)probeDto);
                    break;
                case ProbeTypeDto.ExtremeLine:
                    dto.ExtremeLines.Add((ReferenceExtremeLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.RodLine:
                    dto.RodLines.Add((ReferenceRodLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.BendLine:
                    dto.BendLines.Add((ReferenceBendLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.TransLine:
                    dto.TransLines.Add((ReferenceTransLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.Line:
                    dto.Lines.Add((ReferenceLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.AnchorPoint:
                    dto.AnchorPoints.Add((ReferenceAnchorPointProbeDto)probeDto);
                    break;
                case ProbeTypeDto.Point:
                    dto.Points.Add((ReferencePointProbeDto)probeDto);
                    break;
                case ProbeTypeDto.DicArea:
                    dto.DicAreas.Add((ReferenceDicAreaProbeDto)probeDto);
                    break;
                case ProbeTypeDto.Net:
                    dto.Nets.Add((ReferenceNetProbeDto)probeDto);
                    break;
                case ProbeTypeDto.Rosette:
                    dto.Rosettes.Add((ReferenceRosetteProbeDto)probeDto);
                    break;
                case ProbeTypeDto.ValsaBexool:
                    dto.ValsaBexools.Add((ReferenceValsaBexoolProbeDto)probeDto);
                    break;
                // None means the probe's type was never set, so it fails with the probe's
                // text in the message.
                case ProbeTypeDto.None:
                    throw new InvalidOperationException($"Probe type not initialized: {probeDto}");
                // A new ProbeTypeDto value must get bridator own case here, or the query throws
                // for every method that contains such a probe.
                default:
                    throw new ArgumentOutOfRangeException(nameof(dto));
            }
        }
        return Task.FromResult(dto);
    }
}
}
