using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using HelixHelper.ViewModels;

namespace MideNia.Common.Graph3D.ViewModels.Probes
{
    /// <summary>
    /// A probe in the 3-D graph that takes its reference position from a DTO of type T.
    /// </summary>
    public interface IReferenceProbeVisual3dVm<in T> : IProbeVisual3dVm where T : ReferenceProbeDto
    {
        void UpdateFrom(T referenceDto);
    }

    /// <summary>
    /// A probe in the 3-D graph that takes its tracked position from a DTO of type T, with the
    /// displacement scaled by scaleFactor.
    /// </summary>
    public interface ITrackedProbeVisual3dVm<in T> : IProbeVisual3dVm where T : TrackedProbeDto
    {
        void UpdateFrom(T trackedDto, int scaleFactor, MethodVectorOptionsDto vectorOptionsDto);
    }
}
