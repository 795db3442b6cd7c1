/*
 * Finds which probes of a given capability can be seen by a camera, and applies API-driven value
 * changes to chosen probes. Each setter supplies two lambdas to SetValueWithUiNotification: one
 * changes a single probe, using the method object that call passes in, and one logs the change.
 * Setters that need geometry build a fresh value converter, and for lengths a position checker,
 * from that method inside the lambda. Setters that ignore the method argument (segment count,
 * crack threshold) need no conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Reference.Common;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry.Lines;
using Utils.Logger;

namespace Privenex.Application.Measurement.Commands;

public static partial class SetProbeValueCommand
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(SetProbeValueCommand));

    /// <summary>
    /// Requires an open method, or it throws InvalidOperationException. Returns an empty list when
    /// no probe of type T maps to the camera.
    /// </summary>
    public static List<string> FindProbeIdsByTypeAndCameraIndex<T>(IDomainApp app, int cameraIndex)
        where T : IApiSettable
    {
        if (app.Method == null)
        {
            throw new InvalidOperationException("Method must be open.");
        }

        List<string> probeIds = new List<string>();
        // In 3D a probe qualifies if the joined stereo mapper can project its main point into the
        // requested camera at all. In 2D the point is projected once through the primary camera
        // mapper, and the probe qualifies only if that projection lands on the requested camera
        // index.
        if (app.Method.Is3D)
        {
            JoinedStereoMapper mapper = app.Method.CreateJoinedMapper3D();
            foreach (T probe in app.Method.Probes.OfType<T>())
            {
                CameraPointPx? point = mapper.ToImagePx(cameraIndex, probe.MainPoint);
                if (point != null)
                {
                    probeIds.Add(probe.Id);
                }
            }
        }
        else
        {
            JoinedMonoMapper mapper = app.Method.CreateJoinedMapper2D();
            foreach (T probe in app.Method.Probes.OfType<T>())
            {
                CameraPointPx? point = mapper.PrimaryCameraMapper.WorldToSingleImage(probe.MainPoint);
                // A null projection gives a null CameraIndex, which never equals an int, so probes
                // outside every image are skipped.
                if (point?.CameraIndex == cameraIndex)
                {
                    probeIds.Add(probe.Id);
                }
            }
        }

        return probeIds;
    }

    public static void SetWidthWithUiNotification(IDomainApp app, IReadOnlyList<string> probeIds, decimal uniformWidth)
    {
        // Width is applied uniformly, and the converter is built per probe from the method passed
        // to the lambda.
        SetValueWithUiNotification<IWidthSettable>(
            app,
            probeIds,
            (p, method) => p.SetUniformWidth(uniformWidth, method.CreateValueConverter()),
            p => Log.Info($"Setting width of '{p.Id}' to {uniformWidth}."));
    }

    public static void SetLengthWithUiNotification(IDomainApp app, IReadOnlyList<string> probeIds, decimal l0)
    {
        SetValueWithUiNotification<ILengthSettable>(
            app,
            probeIds,
            (p, method) =>
            {
                IValueConverter valueConverter = method.CreateValueConverter();
                IPointPositionChecker positionChecker = method.CreatePositionChecker();
                // L0 takes both the position checker and the converter, so the new length can be
                // checked against point positions in the method.
                p.SetL0(l0, positionChecker, valueConverter);
            },
            p => Log.Info($"Setting L0 of '{p.Id}' to {l0}."));
    }

    public static void SetTotalLengthWithUiNotification(IDomainApp app, IReadOnlyList<string> probeIds,
        decimal length)
    {
        SetValueWithUiNotification<ITotalLengthSettable>(
            app,
            probeIds,
            (p, method) =>
            {
                IValueConverter valueConverter = method.CreateValueConverter();
                IPointPositionChecker positionChecker = method.CreatePositionChecker();
                p.SetTotalLength(length, positionChecker, valueConverter);
            },
            p => Log.Info($"Setting total length of '{p.Id}' to {length} (-{p.TotalLengthOffset} offset)."));
    }

    public static void SetL0SegmentCountWithUiNotification(IDomainApp app, IReadOnlyList<string> probeIds,
        int l0SegmentCount)
    {
        SetValueWithUiNotification<IL0SubdivisionsSettable>(
            app,
            probeIds,
            (p, _) => p.SetL0SegmentCount(l0SegmentCount),
            p => Log.Info($"Setting L0SegmentCount of '{p.Id}' to {l0SegmentCount}."));
    }

    /// <summary>
    /// Targets a single probe, so the id is wrapped in a one-element array to reuse the multi-probe
    /// path.
    /// </summary>
    public static void MoveLineWithUiNotification(IDomainApp app, string probeId, Line3D referenceLine)
    {
        void LogValue(ILineDetectable p) => Log.Info($"Moving probe '{p.Id}' to the detected line via API.");

        SetValueWithUiNotification<ILineDetectable>(
            app,
            new[] { probeId },
            (p, method) => p.MoveLine(referenceLine, method.CreateValueConverter()),
            LogValue);
    }

    public static void SetCrackThresholdWithUiNotification(IDomainApp app, IReadOnlyList<string> probeIds,
        PrivenexSetCrackThreshold request)
    {
        SetValueWithUiNotification<ICrackThresholdSettable>(
            app,
            probeIds,
            (p, method) => p.SetThreshold(
                request.IsAbsolute,
                request.Threshold0,
                request.Threshold1),
            p => Log.Info($"Setting '{p.Id}' to {request}."));
    }
}
