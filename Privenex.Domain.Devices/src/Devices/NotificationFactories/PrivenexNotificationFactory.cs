/*
 * Builds a real-time notification of probe geometry by converting each computed point or line
 * probe's display geometry from world to camera coordinates. Point probes fill the notification's
 * point list and line probes fill its line list, each in the order the probes are enumerated.
 */
using Privenex.Application.Requests.Api.Notifications;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using System.Collections.Generic;

namespace Privenex.Domain.Devices.Devices.NotificationFactories
{
    internal static class PrivenexNotificationFactory
    {
        public static PrivenexRtProbePositionsWithValues CreateProbePositionsNotification(
            IValueConverter converter, IReadOnlyCollection<IComputedProbe> probes)
        {
            var notification = new PrivenexRtProbePositionsWithValues();

            foreach (var probe in probes)
            {
                if (probe is IComputedPointProbe point)
                {
                    var displayPoint = point.GetDisplayPoint();
                    // A probe with no display point still adds a null entry, so the point list
                    // keeps one slot per point probe and its positions stay aligned with the probe
                    // order.
                    var cameraPoint = displayPoint == null
                        ? null
                        : WorldToCameraConverter.ConvertPoint(converter, displayPoint.Value);
                    notification.Points.Add(cameraPoint);
                }
                else if (probe is IComputedLineProbe line)
                {
                    var displayLine = line.GetDisplayLine();
                    // As with points, a missing display line becomes a null entry rather than
                    // being skipped. Probes that are neither point nor line probes add nothing.
                    var cameraLine = displayLine == null
                        ? null
                        : WorldToCameraConverter.ConvertLine(converter, displayLine.Value);

                    notification.Lines.Add(cameraLine);
                }
            }

            return notification;
        }
    }
}
