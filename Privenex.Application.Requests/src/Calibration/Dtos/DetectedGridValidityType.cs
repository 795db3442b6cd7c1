namespace Privenex.Application.Requests.Calibration.Dtos
{
    /// <summary>
    /// Unknown is first, so an unset value reads as unknown; only Valid marks a usable grid.
    /// </summary>
    public enum DetectedGridValidityType
    {
        /// <summary>
        /// The validity of the grid is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The grid is invalid, because it was not detected.
        /// </summary>
        InvalidNotDetected,

        /// <summary>
        /// The grid is invalid, because it is the same as the last grid.
        /// </summary>
        InvalidIdenticalToLast,

        /// <summary>
        /// The grid is invalid, because the CCG moved in the X and/or Y direction too fast since the last grid detection.
        /// </summary>
        InvalidMovesTooFast,

        /// <summary>
        /// The grid is invalid, because a camera model could not be computed.
        /// </summary>
        InvalidCameraModelNotComputed,

        /// <summary>
        /// The grid is invalid, because of too high RMSE reprojection error.
        /// </summary>
        InvalidReprojectionErrorTooHigh,

        /// <summary>
        /// The grid is invalid, because it is too similar to other recently detected grids.
        /// </summary>
        InvalidTooSimilarToOtherDetected,

        /// <summary>
        /// The grid is valid.
        /// </summary>
        Valid,
    }
}
