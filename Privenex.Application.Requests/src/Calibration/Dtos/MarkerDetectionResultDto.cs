/*
 * Result codes for marker detection, each with a localized display name from Strings. UnknownError
 * is 0, so an unset value reads as an error rather than a success; Ok is 1, and every other code
 * names a specific failure.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    public enum MarkerDetectionResultDto
    {
        /// <summary>
        /// Because UnknownError is 0, default(MarkerDetectionResultDto) never passes as Ok.
        /// </summary>
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_UnknownError))]
        UnknownError = 0,

        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_Ok))]
        Ok = 1,

        /// <summary>
        /// Codes 2 to 13 are explicit, so their integers stay fixed if members are reordered; the
        /// next free number is 14.
        /// </summary>
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_NotFound))]
        NotFound = 2,

        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_TooFewKeyPointsDetected))]
        TooFewKeyPointsDetected = 3,

        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_TooFewGoodPointsDetected))]
        TooFewGoodPointsDetected = 4,

        /// <summary>
        /// The fiducial point count has three separate codes, 5 for none, 6 for too few and 7 for
        /// too many, so a caller can tell which way the count missed.
        /// </summary>
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_NoFiducialPointsDetected))]
        NoFiducialPointsDetected = 5,

        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_TooFewFiducialPointsDetected))]
        TooFewFiducialPointsDetected = 6,

        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_TooManyFiducialPointsDetected))]
        TooManyFiducialPointsDetected = 7,

        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_TooFewPointsAssignedToGrid))]
        TooFewPointsAssignedToGrid = 8,

        /// <summary>
        /// Codes 9 to 13 cover geometric checks on the grid: axis angle, axis size ratio, midpoint
        /// and right-angle placement, and fiducial neighbour count.
        /// </summary>
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_AxisAngleDoesNotApproximate90Degrees))]
        AxisAngleDoesNotApproximate90Degrees = 9,

        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_AxisSizeRationDeviatesTooMuch))]
        AxisSizeRationDeviatesTooMuch = 10,

        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_GridPointDoesNotLieInMiddleOfNeighbors))]
        GridPointDoesNotLieInMiddleOfNeighbors = 11,

        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_GridPointDoesNotLieInRightAngle))]
        GridPointDoesNotLieInRightAngle = 12,

        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.MarkerDetectionResult_FiducialPointHasTooFewNeighbors))]
        FiducialPointHasTooFewNeighbors = 13,
    }
}
