/*
 * Command with no result that updates the stereo estimates of a record in an offline method,
 * addressed by method name and record name. It carries the estimates, the areas of interest in the
 * first image as integer rectangles, and the template side length. All arguments are stored as
 * given without checks.
 */
using Privenex.Application.Requests.Calibration.Services;

using GalriNor.Types.Geometry;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    public class UpdateOfflineMethodStereoEstimates : IRequest
    {
        public UpdateOfflineMethodStereoEstimates(string methodName,
            string recordName,
            IReadOnlyList<IStereoEstimates> stereoEstimates,
            IReadOnlyList<Rectangle2I> firstImageAoIs,
            int templateSide)
        {
            MethodName = methodName;
            RecordName = recordName;
            StereoEstimates = stereoEstimates;
            FirstImageAoIs = firstImageAoIs;
            TemplateSide = templateSide;
        }

        public string MethodName { get; }
        public string RecordName { get; }
        public IReadOnlyList<IStereoEstimates> StereoEstimates { get; }
        public IReadOnlyList<Rectangle2I> FirstImageAoIs { get; }
        public int TemplateSide { get; }
    }
}
