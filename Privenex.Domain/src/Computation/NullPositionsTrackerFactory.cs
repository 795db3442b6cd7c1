/*
 * Returns a new NullPositionsTracker for both 2D and 3D requests and ignores every calibration,
 * method and scale-correction argument, so it can stand wherever an IPositionsTrackerFactory is
 * required.
 */
using System.Collections.Generic;
using Privenex.Domain.Methods;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;

namespace Privenex.Domain.Computation
{
    internal class NullPositionsTrackerFactory : IPositionsTrackerFactory
    {
        public IPositionsTracker Create2D(JoinedMonoMapper calibration2D, Method method,
                                          IReadOnlyList<MonoCalibration> calibrationsForScaleCorrection) =>
            new NullPositionsTracker();

        public IPositionsTracker Create3D(JoinedStereoMapper calibration3D, Method method) =>
            new NullPositionsTracker();
    }
}
