/*
 * A MediatR notification that carries the probe view model whose parameters changed.
 */
using System;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MediatR;

namespace MideNia.Common.Canvas.Notifications
{
    public class ProbeParametersChanged : INotification
    {
        public ProbeParametersChanged(IProbeViewModel probeViewModel)
        {
            // Throwing on null here means handlers never need to null-check ProbeViewModel, which
            // has only a getter.
            ProbeViewModel = probeViewModel
                             ?? throw new ArgumentNullException(nameof(probeViewModel));
        }

        public IProbeViewModel ProbeViewModel { get; }
    }
}
