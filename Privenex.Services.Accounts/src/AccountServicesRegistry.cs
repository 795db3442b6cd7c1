/*
 * Registers LoginService with StructureMap as one shared ILoginService instance.
 */
using StructureMap;

namespace Privenex.Services.Accounts
{
    public class AccountServicesRegistry : Registry
    {
        public AccountServicesRegistry()
        {
            For<ILoginService>().Use<LoginService>().Singleton();
        }
    }
}
