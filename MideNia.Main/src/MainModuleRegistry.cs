/*
 * Registers the home and about pages as named objects, writing each key into MainContentNames
 * first, makes the menu view model a singleton, and registers this assembly's types by default
 * conventions.
 */
using StructureMap;
using Privenex.Infrastructure;
using MideNia.Main.Views;
using MideNia.Main.ViewModels;

namespace MideNia.Main
{
    public class MainModuleRegistry : Registry
    {
        public MainModuleRegistry()
        {
            MainContentNames.HomePage = "HomePage";
            For<object>().Use<HomePage>().Named(MainContentNames.HomePage);

            MainContentNames.AboutPage = "AboutPage";
            For<object>().Use<AboutPage>().Named(MainContentNames.AboutPage);

            For<IMenuViewModel>().Use<MenuViewModel>().Singleton();

			Scan(scanner =>
			{
				scanner.TheCallingAssembly();
				scanner.WithDefaultConventions();
			});
        }
    }
}
