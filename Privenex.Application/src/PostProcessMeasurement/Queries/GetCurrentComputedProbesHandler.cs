/*
 * Builds a snapshot of the probes tracked at one time index of the open offline method, sorted
 * into one list per probe type. The handler finds the method through the request and IDomainApp,
 * then reads the probes stored for that index in the method's DataStorage. It converts each probe
 * with TrackedProbesAssembler, using the method's vector options, and routes the result by its
 * Type into the matching list of TrackedProbesDto. A missing method or missing storage gives a
 * null result, while a bad index or an unhandled type throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Application.Common.Requests;
using Privenex.Application.Measurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;

using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetCurrentComputedProbesHandler : IQueueableRequestHandler<GetCurrentComputedProbes, TrackedProbesDto>
   {
      private readonly IDomainApp _app;

      public GetCurrentComputedProbesHandler(IDomainApp app)
      {
         _app = app ?? throw new ArgumentNullException(nameof(app));
      }

      public Task<TrackedProbesDto> Handle(GetCurrentComputedProbes request, CancellationToken cancellationToken)
      {
         // This query should be called fast to quickly display updated probes.

         switch (request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
         {
            // When no offline method is open, the answer is null rather than an empty DTO.
            case false:
               return Task.FromResult<TrackedProbesDto>(null);
            default:
               var dataStorage = method.DataStorage;

               if (dataStorage is null)
                  return Task.FromResult<TrackedProbesDto>(null);

               // Valid indices run from 0 to TimeMomentCount - 1. With a count of 10, index 10 or
               // -1 throws before the probe array is indexed.
               if (request.TimeIndex < 0 || request.TimeIndex >= dataStorage.TimeMomentCount)
                  throw new ArgumentOutOfRangeException(nameof(request.TimeIndex));

               var computedProbes = dataStorage.ComputedProbes[request.TimeIndex];
               var dto = new TrackedProbesDto();

               foreach (var probe in computedProbes)
               {
                  // The method's vector options go into every conversion, so the DTO content
                  // follows the current method configuration.
                  var dtoItem = TrackedProbesAssembler.TrackedProbeToDto(probe, method.MethodConfig.VectorOptions);


                  // Each cast relies on the assembler returning the concrete DTO class that
                  // matches its Type. A mismatch would throw InvalidCastException.
                  switch (dtoItem.Type)
                  {
                     case ProbeTypeDto.TorsionLine: dto.TorsionLines.Add((TrackedTorsionLineProbeDto)dtoItem); break;
                     case ProbeTypeDto.CrackProbe: dto.CrackProbes.Add((TrackedCrackProbeDto)dtoItem); break;
                     case ProbeTypeDto.ExtremeLine: dto.ExtremeLines.Add((TrackedExtremeLineProbeDto)dtoItem); break;
                     case ProbeTypeDto.RodLine: dto.RodLines.Add((TrackedRodLineProbeDto)dtoItem); break;
                     case ProbeTypeDto.BendLine: dto.BendLines.Add((TrackedBendLineProbeDto)dtoItem); break;
                     case ProbeTypeDto.TransLine: dto.TransLines.Add((TrackedTransLineProbeDto)dtoItem); break;
                     case ProbeTypeDto.Line: dto.Lines.Add((TrackedLineProbeDto)dtoItem); break;
                     case ProbeTypeDto.AnchorPoint: dto.AnchorPoints.Add((TrackedAnchorPointProbeDto)dtoItem); break;
                     case ProbeTypeDto.Point: dto.Points.Add((TrackedPointProbeDto)dtoItem); break;
                     case ProbeTypeDto.DicArea: dto.DicAreas.Add((TrackedDicAreaProbeDto)dtoItem); break;
                     case ProbeTypeDto.Net: dto.Nets.Add((TrackedNetProbeDto)dtoItem); break;
                     case ProbeTypeDto.Rosette: dto.Rosettes.Add((TrackedRosetteProbeDto)dtoItem); break;
                     case ProbeTypeDto.ValsaBexool: dto.ValsaBexools.Add((TrackedValsaBexoolProbeDto)dtoItem); break;
                     // None means the item's type was never set. It throws with the item's text
                     // instead of quietly dropping the probe.
                     case ProbeTypeDto.None: throw new InvalidOperationException($"Probe type not initialized: {dtoItem}");
                     // Any enum value without its own case throws here, so each new probe type
                     // needs a case and a list in TrackedProbesDto.
                     default: throw new ArgumentOutOfRangeException(nameof(dto));
                  }
               }

               return Task.FromResult(dto);
         }
      }
   }
}
