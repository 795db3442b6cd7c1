using System.ComponentModel.DataAnnotations;
using MideNia.Common.Resources;

namespace MideNia.Common.Options
{
    /// <summary>
    /// Where the calibration grid lies; NoGrid is the manual option without a grid.
    /// </summary>
    public enum GridPosition
    {
        NoGrid,

        [Display(ResourceType = typeof(Strings), Name = "GridPositionOnSample")]
        GridOnSample,

        [Display(ResourceType = typeof(Strings), Name = "GridPositionInClamps")]
        GridInClamps,

        [Display(ResourceType = typeof(Strings), Name = "GridPositionOnReferencePlane")]
        GridOnReferencePlane
    }
}
