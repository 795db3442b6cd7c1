// Stand-in for Prism.StructureMap.Wpf, which no registry here serves: the Prism application whose container is StructureMap.
using Prism.Ioc;
using Prism.StructureMap.Ioc;

namespace Prism.StructureMap
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected override IContainerExtension CreateContainerExtension() => new StructureMapContainerExtension();
    }
}
