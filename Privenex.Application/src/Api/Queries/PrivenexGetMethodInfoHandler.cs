/*
 * Builds a PrivenexMethodInfo snapshot of the open method: its id, length unit name, axis
 * distance, a specimen thickness derived from that distance, and one entry per probe. It throws
 * ArgumentNullException for a null request and InvalidOperationException when no method is open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Dtos;
using Privenex.Application.Requests.Api.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Reference;
using Utils.Common.Extensions;

namespace Privenex.Application.Api.Queries
{
    public class PrivenexGetMethodInfoHandler :
        IApiQueryHandler<PrivenexGetMethodInfo, PrivenexMethodInfo>
    {
        private readonly IDomainApp _app;

        public PrivenexGetMethodInfoHandler(IDomainApp app)
        {
            this._app = app;
        }

        public Task<PrivenexMethodInfo> Handle(PrivenexGetMethodInfo request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (this._app.Method == null)
            {
                throw new InvalidOperationException("Method not open, cannot query info.");
            }

            Method method = this._app.Method;
            // SpecimenThickness is twice DistanceToMeasuringPlane from the same config, so a
            // distance of 2.5 gives 5.0.
            var info = new PrivenexMethodInfo(method.Id)
                           {
                               LengthUnit = method.MethodConfig.GetLengthUnitName(),
                               AxisDistance = method.MethodConfig.DistanceToMeasuringPlane,
                               SpecimenThickness = method.MethodConfig.DistanceToMeasuringPlane * 2,
                           };

            // ProbeInfos keeps the order of method.Probes.
            foreach (var probe in method.Probes)
            {
                info.ProbeInfos.Add(GetPrivenexProbeInfo(probe));
            }

            return Task.FromResult(info);
        }

        /// <summary>
        /// Maps one probe to its DTO. The type is converted to ProbeTypeDto with the ConvertTo
        /// extension. L0 is filled only for probes that implement IReadOnlyLineLikeProbe and stays
        /// null for all others.
        /// </summary>
        private static PrivenexProbeInfo GetPrivenexProbeInfo(Probe probe)
        {
            return new PrivenexProbeInfo(probe.Id)
                       {
                           ProbeType = probe.Type.ConvertTo<ProbeTypeDto>(),
                           L0 = (probe as IReadOnlyLineLikeProbe)?.L0
                       };
        }
    }
}
