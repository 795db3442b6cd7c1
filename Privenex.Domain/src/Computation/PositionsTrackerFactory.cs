/*
 * Builds real position trackers for the 2D and 3D paths. Each path derives an image direction from
 * its calibration and passes it to the method to get a computation options manager, which then
 * goes to the tracker's constructor.
 */
using System;
using System.Collections.Generic;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;

namespace Privenex.Domain.Computation
{
    internal class PositionsTrackerFactory : IPositionsTrackerFactory
    {
        public IPositionsTracker Create2D(JoinedMonoMapper calibration2D, Method method,
                                          IReadOnlyList<MonoCalibration> calibrationsForScaleCorrection)
        {
            var imageDirection = ImageDirectionFactory.CreateFrom(calibration2D);

            return new PositionsTracker2D(
                method.CreateComputationOptionsManager(imageDirection),
                calibration2D,
                calibrationsForScaleCorrection);
        }

        public IPositionsTracker Create3D(JoinedStereoMapper calibration3D, Method method)
        {
            // The 3D path needs a MethodConfig3D. Any other config throws before the image
            // direction or options manager is created.
            if (method.MethodConfig is not MethodConfig3D config3D)
                throw new InvalidOperationException("3D method config must be available.");

            var imageDirection = ImageDirectionFactory.CreateFrom(calibration3D);

            return new PositionsTracker3D(
                method.CreateComputationOptionsManager(imageDirection),
                calibration3D,
                config3D);
        }
    }
}
