/*
 * Lists where a calibration grid can be placed; three of the values take localized display names
 * from the Strings resources.
 */
namespace MideNia.Calibration.ViewModels.Steps
{
    using System.ComponentModel.DataAnnotations;
    using Resources;

    public enum GridPosition
    {
        /// <summary>
        /// Has no display name; GridPositionViewModel.Create and GetGridOffset throw
        /// InvalidOperationException for this value.
        /// </summary>
        NoGrid,
        
        [Display(ResourceType = typeof(Strings), Name = "GridPositionOnSample")]
        GridOnSample,
        
        [Display(ResourceType = typeof(Strings), Name = "GridPositionInClamps")]
        GridInClamps,
        
        [Display(ResourceType = typeof(Strings), Name = "GridPositionOnReferencePlane")]
        GridOnReferencePlane
    }
}
