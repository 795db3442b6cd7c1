using System;
using System.Collections.Generic;
using System.ComponentModel;
using MideNia.Common.Options;
using Privenex.Application.Requests.Methods.Dtos;
using WpfCanvas.Common.Overlays.Elements.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common
{
    /// <summary>
    /// A probe as the canvas, the option panels and the workflow see it, whatever its kind.
    /// </summary>
    public interface IProbeViewModel : IMarkerViewModel, ITemplatedMarkerViewModel, INotifyPropertyChanged
    {
        ProbeTypeDto Type { get; }
        string Id { get; }
        string Alias { get; }
        string Name { get; }
        bool CanDeleteByShift { get; }
        IReadOnlyCollection<ComputedQuantityItem> ComputedItems { get; }
        PointComputationOptions TransComputationOptions { get; }
        bool HideProbeModificationProperties { get; set; }

        /// <summary>Raised when a property that changes the drawing of the probe changes.</summary>
        event EventHandler VisualPropertyChanged;

        /// <summary>The reference definition of the probe, or null when it cannot be built yet.</summary>
        ReferenceProbeDto TryCreateGenericReferenceDto(bool allowCoordinateMapping);

        bool HasEstimatedPosition();
    }
}
