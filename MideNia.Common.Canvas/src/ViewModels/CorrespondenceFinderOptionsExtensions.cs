/*
 * Keeps probe view models and the 3D mapper in step with correspondence finder options. One
 * handler pushes a changed option to every probe the owner returns, redraws the canvas for
 * template-side changes, then builds a DTO, lets the owner adjust it and hands it to the mapper if
 * one exists. The other handler copies the current options onto a newly selected marker.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.ViewModels.Probes;
using MideNia.Common.Options;
using System.ComponentModel;
using System.Linq;

namespace MideNia.Common.Canvas.ViewModels;

public static class CorrespondenceFinderOptionsExtensions
{
    public static void CorrespondenceFinderOptionsOnPropertyChanged(this ICorrespondenceFinderOptionsOwner owner,
        object sender, PropertyChangedEventArgs e)
    {
        // Hard cast, so subscribing this handler to any other sender throws InvalidCastException.
        var options = (CorrespondenceFinderOptions)sender;
        var probesToEdit = owner.GetAllProbes();

        if (e.PropertyName == nameof(CorrespondenceFinderOptions.TemplateSide))
        {
            foreach (var markerViewModel in probesToEdit)
            {
                markerViewModel.CorrespondenceFinderTemplateSide = options.TemplateSide;
            }

            owner.RefreshCanvas();
        }
        else if (e.PropertyName == nameof(CorrespondenceFinderOptions.IsTemplateSideFocused))
        {
            foreach (var markerViewModel in probesToEdit)
            {
                markerViewModel.ShowCorrespondenceFinderTemplateSide = options.IsTemplateSideFocused;
            }

            owner.RefreshCanvas();
        }
        else if (e.PropertyName == nameof(CorrespondenceFinderOptions.PatternQualityScore))
        {
            // Only DIC area probes carry a pattern quality, so other probes are skipped, and no
            // canvas refresh follows.
            foreach (var markerViewModel in probesToEdit.OfType<IDicAreaProbeViewModel>())
            {
                markerViewModel.PatternQuality = options.PatternQualityScore;
            }
        }

        // Runs for every property name, including unmatched ones, so the mapper always gets a DTO
        // after the owner's customisation.
        CorrespondenceFinderOptionsDto dto = options.CreateDto();
        owner.CustomizeOptionsOnUpdate(dto);
        owner.Mapper3D?.UpdateOptions(dto);
    }

    public static void ProbesCanvasViewModelOnPropertyChanged(this ICorrespondenceFinderOptionsOwner owner,
        object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ProbesCanvasViewModel.SelectedMarkerViewModel))
            return;

        var canvasViewModel = (ProbesCanvasViewModel)sender;
        // A null selection means a marker was deselected, leaving nothing to update.
        if (canvasViewModel.SelectedMarkerViewModel != null)
        {
            canvasViewModel.SelectedMarkerViewModel.CorrespondenceFinderTemplateSide = owner.CorrespondenceFinderOptions.TemplateSide;

            if (canvasViewModel.SelectedMarkerViewModel is IDicAreaProbeViewModel dicAreaMarker)
            {
                dicAreaMarker.PatternQuality = owner.CorrespondenceFinderOptions.PatternQualityScore;
            }
        }
    }
}
