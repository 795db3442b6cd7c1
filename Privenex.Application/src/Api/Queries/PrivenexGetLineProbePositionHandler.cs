/*
 * Returns the position of the open method's single line probe. When no measurement is running it
 * returns the configured reference line, and while one is running it returns the tracked line from
 * the latest computed probes. Both paths need exactly one probe of type LineProbe and throw
 * InvalidOperationException otherwise, as they do when no method is open.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Dtos;
using Privenex.Application.Requests.Api.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;

namespace Privenex.Application.Api.Queries
{
    public class PrivenexGetLineProbePositionHandler :
        IApiQueryHandler<PrivenexGetLineProbePosition, PrivenexLineProbePosition>
    {
        private readonly IDomainApp _app;

        public PrivenexGetLineProbePositionHandler(IDomainApp app)
        {
            this._app = app;
        }

        public async Task<PrivenexLineProbePosition> Handle(PrivenexGetLineProbePosition request, CancellationToken cancellationToken)
        {
            if (this._app.Method == null)
            {
                throw new InvalidOperationException("Method not open, cannot get line position.");
            }

            // A null MethodComputer means no measurement is running, so the stored probe
            // definition is used.
            if (this._app.MethodComputer == null)
            {
                var probes = this._app.Method.Probes.Where(item => item.Type == ProbeType.LineProbe).ToList();
                if (probes.Count != 1)
                {
                    throw new InvalidOperationException("Method does not have exactly one line probe, cannot get line position.");
                }

                // The cast relies on every probe of type LineProbe being a LineProbe instance.
                return new PrivenexLineProbePosition(((LineProbe)probes[0]).ReferenceLine);
            }
            else
            {
                // Computed probes may not exist yet. Because tries starts at 1 and the loop stops
                // at 10, it polls up to 9 more times at 100 ms, so it waits about 900 ms at most
                // before giving up. Cancelling the token ends the wait with an exception from
                // Task.Delay.
                var computedProbes = this._app.MethodComputer.GetLastProbes();
                int tries = 1;
                while (computedProbes == null && tries < 10)
                {
                    await Task.Delay(100, cancellationToken).ConfigureAwait(false);
                    computedProbes = this._app.MethodComputer.GetLastProbes();
                    tries++;
                }
                if (computedProbes == null)
                {
                    throw new InvalidOperationException("Measurement is running, but nothing is computed, cannot get line position.");
                }

                var probes = computedProbes.Where(item => item.Type == ProbeType.LineProbe).ToList();
                if (probes.Count != 1)
                {
                    throw new InvalidOperationException("Method does not have exactly one line probe, cannot get line position.");
                }

                return new PrivenexLineProbePosition(((IComputedLineProbe)probes[0]).TrackedLine);
            }
        }
    }
}
