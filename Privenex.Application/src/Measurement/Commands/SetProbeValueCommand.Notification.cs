using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Reference.Common;
using Privenex.Infrastructure;

namespace Privenex.Application.Measurement.Commands;

public static partial class SetProbeValueCommand
{
    /// <summary>
    /// Sets a value on the listed probes of the open method that take it (on all of them for a
    /// null list) and tells the views which reference probes changed.
    /// </summary>
    private static void SetValueWithUiNotification<T>(IDomainApp app, IReadOnlyList<string> probeIds, Action<T, Method> setValue, Action<T> logValue)
        where T : IApiSettable
    {
        var method = app.Method ?? throw new InvalidOperationException("Method must be open.");
        var probes = method.Probes.OfType<T>().Where(p => probeIds == null || probeIds.Contains(p.Id)).ToList();
        var missing = probeIds?.Except(probes.Select(p => p.Id)).FirstOrDefault();
        if (missing != null)
            throw new InvalidOperationException($"Probe '{missing}' does not exist or cannot take this value.");

        var notification = new ReferenceProbesChangedNotification(method.Id);
        foreach (var probe in probes)
        {
            logValue(probe);
            setValue(probe, method);
            notification.ProbeIds.Add(probe.Id);
        }

        EventNotifier.Publish(notification);
    }
}
