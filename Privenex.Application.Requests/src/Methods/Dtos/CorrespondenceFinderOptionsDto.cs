namespace Privenex.Application.Requests.Methods.Dtos
{
    /// <summary>
    /// Pixel limits are held as whole pixels while the sigma, residual and epipolar limits are
    /// fractional.
    /// </summary>
    public class CorrespondenceFinderOptionsDto
    {
        /// <summary>
        /// Gets or sets the side of the square in the reference image where there is the point we match.
        /// </summary>
        public int TemplateSide { get; set; }

        /// <summary>
        /// Gets or sets the maximum allowed difference between the computed disparities for the matching reconstructed points.
        /// </summary>
        public int MaxDisparityChangePx { get; set; }

        /// <summary>
        /// Gets or sets the maximum search radius around the estimated position in the tested image.
        /// </summary>
        public int MaxGlobalSearchRadiusPx { get; set; }

        /// <summary>
        /// Gets or sets the additional limit of maximum distance in epipolar undistorted
        /// coordinates after the final match is found.
        /// </summary>
        public double MaxFinalEpipolarUndistPx { get; set; }

        /// <summary>
        /// Gets or sets the maximum allowed sigma for the point found in each camera.
        /// </summary>
        public double MaxPositionSigmaPx { get; set; }

        /// <summary>
        /// Gets or sets the maximum mean square reprojection error per pixel allowed.
        /// </summary>
        public double MaxResidualPerPixel { get; set; }

        /// <summary>
        /// Gets or sets the quality score applied to patterns in the image.
        /// </summary>
        public double PatternQualityScore { get; set; }

        /// <summary>
        /// Gets or sets if the mode should use a more complex search around the previous match.
        /// </summary>
        public bool ComplexSearch { get; set; }
    }
}
