/*
 * Prism module that registers no types and, once initialized, resolves the region manager to
 * attach the Menu view to the "MenuContent" region.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using MideNia.Main.Views;

namespace MideNia.Main
{
    public class MainModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("MenuContent", typeof(Menu));
        }
    }
}
