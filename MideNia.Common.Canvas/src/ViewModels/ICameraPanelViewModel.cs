using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Measurement.ViewModels;
using Prism.Commands;
using System.Windows.Input;
using GalriNor.Types.Calibration;

namespace MideNia.Common.Canvas.ViewModels
{
    /// <summary>
    /// View model interface for the camera panel that handles probe management,
    /// copying, deletion, and position updates across supported measurement methods.
    /// </summary>
    public interface ICameraPanelViewModel : IVideoRecorderCanvasViewModel, IMethodSpecificViewModel
    {
        bool AreDeformedImagesShown { get; }

        /// <summary>
        /// Probe type placed by the next add on the canvas.
        /// </summary>
        ProbeTypeDto EntryProbeType { get; set; }

        ICommand CopyProbeCommand { get; }

        /// <summary>
        /// Takes the probe to delete as the command parameter.
        /// </summary>
        DelegateCommand<IProbeViewModel> DeleteProbeCommand { get; }

        /// <summary>
        /// Settable here, while the canvas interface exposes only a getter for the same command.
        /// </summary>
        DelegateCommand<IProbeViewModel> UpdateProbePositionCommand { get; set; }

        IDisplayCoordinatesMapper CoordinatesMapper { get; }

        IProbesCanvasViewModel ProbesCanvasViewModel { get; }

        /// <summary>
        /// Read-only here; selection is changed through the probes canvas, whose property is
        /// settable.
        /// </summary>
        IProbeViewModel SelectedMarkerViewModel { get; }

        /// <summary>
        /// Builds the reference DTO describing the current probes.
        /// </summary>
        ReferenceProbesDto CreateReferenceDto();
    }
}
