// Stand-in for Prism.Core (modularity), which no registry here serves: modules listed by type and started in the order they were added.
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleInfo
    {
        string ModuleType { get; }
    }

    public class ModuleInfo : IModuleInfo
    {
        public ModuleInfo(Type moduleType)
        {
            ModuleType = moduleType.AssemblyQualifiedName;
        }

        public string ModuleType { get; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<IModuleInfo> Modules { get; }

        IModuleCatalog AddModule(IModuleInfo moduleInfo);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<IModuleInfo> _modules = new List<IModuleInfo>();

        public IEnumerable<IModuleInfo> Modules => _modules;

        public IModuleCatalog AddModule(IModuleInfo moduleInfo)
        {
            _modules.Add(moduleInfo ?? throw new ArgumentNullException(nameof(moduleInfo)));
            return this;
        }
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule(this IModuleCatalog catalog, Type moduleType)
        {
            if (!typeof(IModule).IsAssignableFrom(moduleType))
                throw new ArgumentException($"{moduleType} does not implement IModule.", nameof(moduleType));

            return catalog.AddModule(new ModuleInfo(moduleType));
        }
    }

    public interface IModuleManager
    {
        void Run();
    }

    /// <summary>
    /// Creates each catalogued module from the container, lets it register its types, then initializes them all.
    /// </summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog _catalog;
        private readonly IContainerExtension _container;

        public ModuleManager(IModuleCatalog catalog, IContainerExtension container)
        {
            _catalog = catalog;
            _container = container;
        }

        public void Run()
        {
            var modules = new List<IModule>();
            foreach (var info in _catalog.Modules)
            {
                var type = Type.GetType(info.ModuleType, true);
                var module = (IModule)_container.Resolve(type);
                module.RegisterTypes(_container);
                modules.Add(module);
            }

            // Here every module's RegisterTypes runs before any module's OnInitialized. Prism
            // calls RegisterTypes and then OnInitialized on each module before moving to the next
            // one. It also orders modules by their dependencies, which this stub ignores.
            foreach (var module in modules)
                module.OnInitialized(_container);
        }
    }
}
