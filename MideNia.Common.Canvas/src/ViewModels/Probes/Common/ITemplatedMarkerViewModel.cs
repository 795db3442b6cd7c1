using GalriNor.Types.Calibration;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common
{
    /// <summary>
    /// A marker drawn with the correlation template around its points, whose side the
    /// correspondence finder options set.
    /// </summary>
    public interface ITemplatedMarkerViewModel
    {
        IDisplayCoordinatesMapper CoordinatesMapper { get; }
        int TemplateWidth { get; }
        int TemplateHeight { get; }
        int? CorrespondenceFinderTemplateSide { get; set; }
        bool ShowCorrespondenceFinderTemplateSide { get; set; }
    }
}
