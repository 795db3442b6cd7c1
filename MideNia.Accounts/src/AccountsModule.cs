/*
 * Implements Prism's module hooks, both empty, so loading this module registers and initializes
 * nothing by itself.
 */
using Prism.Ioc;
using Prism.Modularity;
using StructureMap;

namespace MideNia.Accounts
{
    public class AccountsModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
