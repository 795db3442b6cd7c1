/*
 * Builds a StructureMap registry that records each account panel's page name in the shared
 * MainContentNames and registers the panel as a named object under that same name. It then scans
 * the calling assembly with default conventions.
 */
using Privenex.Infrastructure;
using MideNia.Accounts.Views;
using StructureMap;
using StructureMap.Graph;

namespace MideNia.Accounts
{
    public class AccountsModuleRegistry : Registry
    {
        public AccountsModuleRegistry()
        {
            // Each name is assigned before the Named call on the next line reads it, so the key
            // and the published name always match.
            MainContentNames.SignInPage = nameof(SignInPanel);
            For<object>().Use<SignInPanel>().Named(MainContentNames.SignInPage);

            MainContentNames.SignOutPage = nameof(SignOutPanel);
            For<object>().Use<SignOutPanel>().Named(MainContentNames.SignOutPage);

            MainContentNames.ChangeAdminPasswordPage = nameof(ChangeAdminPasswordPanel);
            For<object>().Use<ChangeAdminPasswordPanel>().Named(MainContentNames.ChangeAdminPasswordPage);

            Scan(scanner =>
            {
                scanner.TheCallingAssembly();
                scanner.WithDefaultConventions();
            });
        }
    }
}
