/*
 * Moves the reference line of the open method's single line probe to a position sent through the
 * API. The method must be open, must not be computing, and must hold exactly one line probe. The
 * new line is applied first and then checked against the image; if the probe would map outside the
 * image, the previous line is put back and the call throws. On success a notification names the
 * changed probe.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Reference.Common;
using Privenex.Infrastructure;
using GalriNor.Types.Geometry.Lines;
using Utils.Logger;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexSetLineProbePositionHandler : IApiCommandHandler<PrivenexSetLineProbePosition>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(PrivenexSetLineProbePositionHandler));
        private readonly IDomainApp _app;

        public PrivenexSetLineProbePositionHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(PrivenexSetLineProbePosition request, CancellationToken cancellationToken)
        {
            var method = _app.Method;
            
            // Both guards run before any probe is touched, so a failure here leaves the method
            // unchanged.
            if (method == null)
                throw new InvalidOperationException("Method not open, cannot set line position.");

            if (_app.MethodComputer != null)
                throw new InvalidOperationException("Measurement is running, cannot set line position.");

            // Zero line probes and two or more both fail, because the handler cannot tell which
            // line to move.
            List<Probe> lineProbes = method.Probes.Where(p => p.Type == ProbeType.LineProbe).ToList();
            
            if (lineProbes.Count != 1)
                throw new InvalidOperationException("Method does not have exactly one line probe, cannot set line position.");
            
            var lineProbe = lineProbes[0];

            // This cast expects the line probe to implement IReferenceLineSettable and throws
            // InvalidCastException if it does not.
            var settableLineProbe = (IReferenceLineSettable)lineProbe;
            
            Log.Info($"Setting position of '{lineProbe.Id}' to {request.Position}.");

            // The current line is saved before the change so it can be restored if the new
            // position is rejected.
            var storedRefLine = settableLineProbe.ReferenceLine;

            // The same converter sets the new line and, if needed, restores the old one.
            IValueConverter valueConverter = method.CreateValueConverter();

            settableLineProbe.SetReferenceLine(request.Position, valueConverter);

            IPointPositionChecker pointPositionChecker = method.CreatePositionChecker();

            // The image check can only run after the line has been set, which is why the line must
            // be rolled back when the check fails.
            if (lineProbe.MapsOutsideOfImage(pointPositionChecker))
            {
                settableLineProbe.SetReferenceLine(storedRefLine, valueConverter);
                throw new InvalidOperationException("Probe maps outside of image, cannot set line position.");
            }

            // Only the moved probe's id is listed in the notification for this method.
            EventNotifier.Publish(new ReferenceProbesChangedNotification(method.Id) { ProbeIds = { lineProbe.Id } });

            return Task.CompletedTask;
        }
    }
}
