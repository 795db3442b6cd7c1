/*
 * Answers a queued request for the probes that the method computer tracked most recently,
 * converting each one into a tracked-probe DTO and grouping them into one list per probe type. It
 * returns null rather than an empty DTO when no method identity can be resolved, when there is no
 * method computer, or when the computer has no last probes. The open method's vector options are
 * passed to the assembler for every probe.
 */
using System;
using Privenex.Application.Common.Requests;
using Privenex.Application.Measurement.Dtos;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Probes;
using Utility.QueueableRequest;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Dtos;

namespace Privenex.Application.Measurement.Queries {
/// <summary>
/// Handler for a query that returns last computed probes
/// </summary>
public class GetLastComputedProbesHandler : IQueueableRequestHandler<GetLastComputedProbes, TrackedProbesDto> {
    private readonly IDomainApp _app;

    /// <summary>
    /// Constructor
    /// </summary>
    public GetLastComputedProbesHandler(IDomainApp app) {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    /// <inheritdoc />
    public Task<TrackedProbesDto> Handle(GetLastComputedProbes request, CancellationToken cancellationToken) {
        // The computer is read once into a local so that the null check and the later
        // GetLastProbes call use the same instance.
        var trackedProbes = _app.MethodComputer;
        // TryGetMethodIdentity supplies the method whose config the conversion needs. Either
        // failure yields a null result.
        if (!request.TryGetMethodIdentity(_app, out var method) || trackedProbes == null) {
            return Task.FromResult<TrackedProbesDto>(null);
        }

        var probes = trackedProbes.GetLastProbes();
        // Null from the computer means there is nothing to report. An empty collection instead
        // yields a DTO to which nothing is added.
        if (probes == null) {
            return Task.FromResult<TrackedProbesDto>(null);
        }
        var dto = new TrackedProbesDto();
        foreach (var probe in probes) {
            var probeDto = TrackedProbesAssembler.TrackedProbeToDto(probe, method.MethodConfig.VectorOptions);
            // Each cast below relies on the assembler returning the concrete tracked DTO class
            // that matches its Type. A mismatch throws InvalidCastException.
            switch (probeDto.Type) {
                case ProbeTypeDto.TorsionLine:
                    dto.TorsionLines.Add((TrackedTorsionLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.CrackProbe:
                    dto.CrackProbes.Add((TrackedCrackProbeDto)probeDto);
                    break;
                case ProbeTypeDto.ExtremeLine:
                    dto.ExtremeLines.Add((TrackedExtremeLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.RodLine:
                    dto.RodLines.Add((TrackedRodLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.BendLine:
                    dto.BendLines.Add((TrackedBendLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.TransLine:
                    dto.TransLines.Add((TrackedTransLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.Line:
                    dto.Lines.Add((TrackedLineProbeDto)probeDto);
                    break;
                case ProbeTypeDto.AnchorPoint:
                    dto.AnchorPoints.Add((TrackedAnchorPointProbeDto)probeDto);
                    break;
                case ProbeTypeDto.Point:
                    dto.Points.Add((TrackedPointProbeDto)probeDto);
                    break;
                case ProbeTypeDto.DicArea:
                    dto.DicAreas.Add((TrackedDicAreaProbeDto)probeDto);
                    break;
                case ProbeTypeDto.Net:
                    dto.Nets.Add((TrackedNetProbeDto)probeDto);
                    break;
                case ProbeTypeDto.Rosette:
                    dto.Rosettes.Add((TrackedRosetteProbeDto)probeDto);
                    break;
                case ProbeTypeDto.ValsaBexool:
                    dto.ValsaBexools.Add((TrackedValsaBexoolProbeDto)probeDto);
                    break;
                // None means the tracked probe's type was never set.
                case ProbeTypeDto.None:
                    throw new InvalidOperationException($"Probe type not initialized: {probeDto}");
                default:
                    // A Type value with no case here fails the whole query, not just that one
                    // probe.
                    throw new ArgumentOutOfRangeException(nameof(dto));
            }
        }

        return Task.FromResult(dto);
    }
}
}
