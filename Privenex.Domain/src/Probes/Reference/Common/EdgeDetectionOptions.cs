using System.Runtime.Serialization;
using GalriNor.Tracking.ShapeDetectors;

namespace Privenex.Domain.Probes.Reference.Common;

/// <summary>
/// Options for edge detection that are converted into <see cref="EdgeDetectorOptions"/>.
/// </summary>
[DataContract(Name = nameof(EdgeDetectionOptions), Namespace = "")]
public class EdgeDetectionOptions
{
    /// <summary>
    /// One shared library instance supplies the default gradient threshold; it is only read.
    /// </summary>
    private static readonly EdgeDetectorOptions Default = new();

    /// <summary>
    /// The threshold of pixel gradient for edge detection.
    /// </summary>
    [DataMember(Name = nameof(MinGradientForEdge), Order = 1)]
    public short MinGradientForEdge { get; set; }

    /// <summary>
    /// A factor to correct the normalized width.
    /// </summary>
    [DataMember(Name = nameof(WidthCorrectionFactor), Order = 2)]
    public double WidthCorrectionFactor { get; set; }

    /// <summary>
    /// Whether the detection range is displayed for edges found at top and bottom side of the detection rectangle.
    /// </summary>
    [DataMember(Name = nameof(ShowDetectionRange), Order = 3)]
    public bool ShowDetectionRange { get; set; }

    /// <summary>
    /// Creates a new instance and initializes all properties to default values.
    /// </summary>
    public EdgeDetectionOptions()
    {
        PostInitialize();
    }

    /// <summary>
    /// Called after this instance has been deserialized.
    /// </summary>
    /// <param name="context">The serialization context.</param>
    [OnDeserialized()]
    private void OnDeserialized(StreamingContext context)
    {
        PostInitialize();
    }

    private void PostInitialize()
    {
        // Zero or negative values count as unset, both for new and for deserialized instances.
        if (MinGradientForEdge <= 0) MinGradientForEdge = Default.MinGradientForEdge;
        // A factor of 1 leaves the normalized width unchanged.
        if (WidthCorrectionFactor <= 0) WidthCorrectionFactor = 1;
    }

    /// <summary>
    /// Converts this options into problem-independent options for edge detector.
    /// </summary>
    /// <returns>Options suitable for the edge detector.</returns>
    internal EdgeDetectorOptions ToDomain()
    {
        // Only the gradient threshold is passed on; the width factor and the display flag are not
        // part of the detector options.
        return new EdgeDetectorOptions()
        {
            MinGradientForEdge = MinGradientForEdge
        };
    }
}
