/*
 * Exposes the option sets for method computation, correspondence finding, vector display and
 * vibrography, a mode selector for correspondence finding, and flags for transversal options and
 * the point spectrum license.
 */
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Options;
using MideNia.Common.Canvas.ViewModels.Probes.Common;

namespace MideNia.Common.Canvas.ViewModels
{
    /// <summary>
    /// View model interface for computation options.
    /// </summary>
    public interface IComputationOptionsViewModel : IMethodSpecificViewModel
    {
        MethodComputationOptions MethodComputationOptions { get; }

        CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

        VectorDisplayOptions VectorDisplayOptions { get; }

        VibrographyOptions VibrographyOptions { get; }

        ICorrespondenceFindingModeSelectorViewModel CorrespondenceFindingModeSelector { get; }

        bool HasTransversalOptions { get; }

        bool HasPointSpectrumLicense { get; }

        /// <summary>
        /// The selected probe is passed in through a method, because the interface exposes no
        /// property for it.
        /// </summary>
        void SetSelectedMarkerViewModel(IProbeViewModel value);
    }
}
