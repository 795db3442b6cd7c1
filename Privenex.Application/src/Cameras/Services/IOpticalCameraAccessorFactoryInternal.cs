/*
 * Extends the public optical camera accessor factory with an overload that creates accessors from
 * an offline method.
 */
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Domain.Methods;

namespace Privenex.Application.Cameras.Services
{
    public interface IOpticalCameraAccessorFactoryInternal : IOpticalCameraAccessorFactory
    {
        IOpticalCameraAccessor Create(OfflineMethod method);
    }
}
