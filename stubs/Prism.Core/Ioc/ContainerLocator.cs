// Stand-in for Prism.Core (dependency injection), which no registry here serves: the one place the application's container is found from code the container did not build.
using System;

namespace Prism.Ioc
{
    public static class ContainerLocator
    {
        private static Func<IContainerExtension> _factory;
        private static Lazy<IContainerExtension> _current;

        public static IContainerProvider Container => Current;

        public static IContainerExtension Current => _current?.Value;

        public static void SetContainerExtension(Func<IContainerExtension> factory)
        {
            _factory = factory;
            _current = new Lazy<IContainerExtension>(_factory);
        }
    }
}
