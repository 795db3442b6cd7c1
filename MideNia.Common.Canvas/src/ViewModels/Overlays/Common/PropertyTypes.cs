namespace MideNia.Common.Canvas.ViewModels.Overlays.Common;

/// <summary>
/// The overlay settings that new probes are built with; each name is the property that holds it.
/// </summary>
public enum PropertyTypes
{
    EdgeDetector,
    SampleEdgeDetector,
    SpecimenDiameter,
    SpecimenThicknessOrDiameter,
    ValueConverterService,
}
