/*
 * Lists the categories of computed values and defines a method-specific probe that is typed by its
 * reference and tracked DTOs. The probe builds a reference DTO from its positions, can be reset
 * from such a DTO, and updates its tracked positions from tracked results together with vector
 * options. The tracked type parameter is contravariant (in) because the interface only consumes
 * it.
 */
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using GalriNor.Types.Calibration;
using WpfCanvas.Common.Overlays.Elements.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common
{
    public enum ComputedValueCategoryType
    {
        Positions,
        LengthsAndStrains,
        DoubledLengthsAndStrains,
        WidthsAndTransStrains,
        Displacements,
        PrincipalStrains,
        DirectionalStrains,
        Velocities,
        Accelerations,
        Frequencies,
        Angles,
        CurvilinearCoordinates,
    }

    /// <summary>
    /// View model interface for an method type specific probe.
    /// </summary>
    public interface IComputedProbeViewModel<TReferenceProbeDto, in TTrackedProbeDto> :
        IProbeViewModel, ITemplatedMarkerViewModel
        where TReferenceProbeDto : ReferenceProbeDto
        where TTrackedProbeDto : TrackedProbeDto
    {
        bool AreAutomaticChangesAndNotificationsEnabled { get; set; }

        TReferenceProbeDto TryCreateReferenceDto(bool allowCoordinateMapping);

        void SetReferencePositionsFrom(TReferenceProbeDto dto, bool entireProbe);

        /// <summary>
        /// Takes the vector options with each update, so tracked positions are applied together
        /// with the settings in force at that moment.
        /// </summary>
        void UpdateTrackedPositionsFrom(TTrackedProbeDto dto, MethodVectorOptionsDto vectorOptionsDto);

        void SetCoordinatesMapper(IDisplayCoordinatesMapper mapper);

        void ExpandCategoriesWithSelectedItems();
    }
}
