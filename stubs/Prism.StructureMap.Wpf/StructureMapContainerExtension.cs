// Stand-in for Prism.StructureMap.Wpf, which no registry here serves: Prism's container calls handed on to a real StructureMap container.
using System;
using Prism.Ioc;
using StructureMap;

namespace Prism.StructureMap.Ioc
{
    public class StructureMapContainerExtension : IContainerExtension
    {
        public StructureMapContainerExtension()
            : this(new Container())
        {
        }

        public StructureMapContainerExtension(IContainer container)
        {
            Instance = container;
        }

        public IContainer Instance { get; }

        public object Resolve(Type type) => Instance.GetInstance(type);

        public object Resolve(Type type, string name) => Instance.GetInstance(type, name);

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.Configure(c => c.For(type).Use(instance));
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.Configure(c => c.For(from).Use(to).Singleton());
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.Configure(c => c.For(from).Use(to));
            return this;
        }
    }
}
