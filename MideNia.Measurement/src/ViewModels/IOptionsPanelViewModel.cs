/*
 * Contract for the computation options panel, linked to a real-time camera panel that can be
 * assigned after creation, and exposing additional camera options read-only.
 */
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Options;

namespace MideNia.Measurement.ViewModels
{
    public interface IOptionsPanelViewModel : IComputationOptionsViewModel,
        IActivatableViewModel, IRealTimeMethodSpecificViewModel
    {
        IRealTimeCameraPanelViewModel CameraPanelViewModel { get; set; }
        AdditionalCameraOptions AdditionalCameraOptions { get; }
    }
}
