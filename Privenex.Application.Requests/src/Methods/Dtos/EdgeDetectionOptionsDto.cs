namespace Privenex.Application.Requests.Methods.Dtos
{
    /// <summary>
    /// Every setting is mutable and unvalidated, so range checks belong to whoever consumes the
    /// options.
    /// </summary>
    public class EdgeDetectionOptionsDto
    {
        /// <summary>
        /// Gets or sets a value indicating whether the mode starts automatically
        /// detecting edges when the method is opened.
        /// </summary>
        public bool DetectEdgesAtStart { get; set; }

        /// <summary>
        /// Gets or sets the minimal gradient of intensities of pixels between the pavement and the background needed for the edge to be detected.
        /// </summary>
        public short MinGradientForEdge { get; set; }

        /// <summary>
        /// Gets or sets the width correction factor, which is used to compensate the error caused by straight edge detector simplification.
        /// </summary>
        public double WidthCorrectionFactor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we want to show the area, where the mode is searching for the pavements edges or not.
        /// </summary>
        public bool ShowDetectionRange { get; set; }
    }
}
