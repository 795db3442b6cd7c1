/*
 * Builds default stereo correspondence finder options: template size 37, undistorted computation,
 * and a final epipolar limit of 1.5 undistorted pixels.
 */
using GalriNor.Tracking.Search.Stereo;

namespace Privenex.Domain.Computation
{
    public static class CorrespondenceFinderOptionsExtensions
    {
        private const int TemplateSizeOfCorrespondenceFinder = 37;

        public static CorrespondenceFinderOptions CreateWithDefaults()
        {
            return new CorrespondenceFinderOptions(TemplateSizeOfCorrespondenceFinder)
                   {
                       ComputationMethod = CorrespondenceFinderComputationMethod.Undistorted,
                       MatcherOptions =
                       {
                           MaxFinalEpipolarUndistPx = 1.5
                       }
                   };
        }
    }
}
