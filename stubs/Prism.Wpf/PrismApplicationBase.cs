// Stand-in for Prism.Wpf (application bootstrapping), which no registry here serves: builds the container, registers Prism's services, sets CommonServiceLocator over the container, creates the shell and starts the modules.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using CommonServiceLocator;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism")]
[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        private IContainerExtension _containerExtension;
        private IModuleCatalog _moduleCatalog;

        public IContainerProvider Container => _containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
        }

        protected virtual void Initialize()
        {
            _containerExtension = CreateContainerExtension();
            ContainerLocator.SetContainerExtension(() => _containerExtension);
            ServiceLocator.SetLocatorProvider(() => new ContainerServiceLocator(_containerExtension));
            _moduleCatalog = CreateModuleCatalog();
            RegisterRequiredTypes(_containerExtension);
            RegisterTypes(_containerExtension);

            ConfigureModuleCatalog(_moduleCatalog);
            ConfigureDefaultRegionBehaviors(_containerExtension.Resolve<IRegionBehaviorFactory>());

            var shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, _containerExtension.Resolve<IRegionManager>());
                InitializeShell(shell);
            }

            InitializeModules();
            OnInitialized();
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(IContainerExtension), _containerExtension);
            containerRegistry.RegisterInstance(typeof(IContainerProvider), _containerExtension);
            containerRegistry.RegisterInstance(typeof(IModuleCatalog), _moduleCatalog);
            containerRegistry.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            containerRegistry.RegisterSingleton(typeof(IRegionManager), typeof(RegionManager));
            containerRegistry.RegisterSingleton(typeof(IRegionBehaviorFactory), typeof(RegionBehaviorFactory));
            containerRegistry.RegisterSingleton(typeof(IModuleManager), typeof(ModuleManager));
            containerRegistry.Register(typeof(IRegionNavigationJournal), typeof(RegionNavigationJournal));
        }

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        /// <summary>
        /// This is empty here, so new regions get no behaviours from the factory. Prism's default
        /// implementation registers its standard region behaviours, such as view auto-population,
        /// region context syncing and active-aware tracking, through AddIfMissing.
        /// </summary>
        protected virtual void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
        }

        protected virtual void InitializeShell(Window shell) => MainWindow = shell;

        protected virtual void InitializeModules() => _containerExtension.Resolve<IModuleManager>().Run();

        protected virtual void OnInitialized() => MainWindow?.Show();

        private sealed class ContainerServiceLocator : ServiceLocatorImplBase
        {
            private readonly IContainerProvider _container;

            public ContainerServiceLocator(IContainerProvider container) => _container = container;

            protected override object DoGetInstance(Type serviceType, string key)
                => key == null ? _container.Resolve(serviceType) : _container.Resolve(serviceType, key);

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
                => (IEnumerable<object>)_container.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));
        }
    }
}
