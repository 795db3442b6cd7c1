/*
 * Assigns temperatures to the mappable points of each thermal tracked probe by projecting each
 * point into a camera image and converting that pixel's 8-bit luminance linearly into the given
 * temperature range. Probes are processed in parallel, each filling its own temperature array
 * before calling UpdateTemperatures. The shared coordinates mapper has MapToTrackableCamera
 * switched off for the whole run and its previous value put back afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference.Common;
using GalriNor.Types;
using GalriNor.Types.Calibration;
using GalriNor.Types.Utilities;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Computation;

public static class TemperatureMappingHelper
{
    public static void UpdateTrackedTemperatures(IReadOnlyList<CameraImageB> images,
        IEnumerable<IComputedProbe> probesToUpdate, IDisplayCoordinatesMapper coordinatesMapper,
        Range2D temperatureMappingRange)
    {
        if (images == null)
        {
            throw new ArgumentNullException(nameof(images));
        }

        if (probesToUpdate == null)
        {
            throw new ArgumentNullException(nameof(probesToUpdate));
        }

        if (coordinatesMapper == null)
        {
            throw new ArgumentNullException(nameof(coordinatesMapper));
        }


        // Maps luminance 0 to the range start and 255 to its end; e.g. range 20 to 120 turns 51
        // into 40.
        var interpolation = new LinearInterpolation1D(
            0.0,
            255.0,
            temperatureMappingRange.Start,
            temperatureMappingRange.End);


        bool mapToTrackableCamera = coordinatesMapper.MapToTrackableCamera;
        // Switched once before the parallel loop, since every worker uses the same mapper.
        coordinatesMapper.MapToTrackableCamera = false;


        // The probe list is materialized first so the parallel loop works over a fixed array.
        Parallel.ForEach(probesToUpdate.OfType<TrackedProbe>().Where(item => item.ReferenceProbe.IsThermal)
            .ToArray(), thermalTrackedProbe =>
        {
            var mappablePoints = thermalTrackedProbe.GetThermalMappablePoints();

            // Points that are null or fail to project stay null, keeping indices aligned with the
            // mappable points.
            var temperatures = new double?[mappablePoints.Length];

            for (int i = 0; i < mappablePoints.Length; i++)
            {
                var mappablePoint = mappablePoints[i];
                if (mappablePoint != null)
                {
                    var projected = coordinatesMapper.WorldToSingleImage(mappablePoint.Value);
                    if (projected != null)
                    {
                        // Pixel coordinates are truncated toward zero; images is indexed by the
                        // returned camera index, the image by [x, y].
                        int c = projected.Value.CameraIndex;
                        int x = (int)projected.Value.PointPx.X;
                        int y = (int)projected.Value.PointPx.Y;

                        byte luminance = images[c].Image[x, y];

                        temperatures[i] = interpolation.GetY(luminance);
                    }
                }
            }

            thermalTrackedProbe.UpdateTemperatures(temperatures);
        });


        coordinatesMapper.MapToTrackableCamera = mapToTrackableCamera;
    }
}
