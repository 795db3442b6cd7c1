using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.ViewModels.Probes.Common;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    /// <summary>
    /// Rod line probe view model interface: an extreme line whose reference points sit in two end groups.
    /// </summary>
    public interface IRodLineProbeViewModel : IExtremeLineProbeViewModel,
        IComputedProbeViewModel<ReferenceRodLineProbeDto, TrackedRodLineProbeDto>
    {
    }
}
