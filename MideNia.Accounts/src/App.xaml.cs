using System.Windows;

namespace MideNia.Accounts
{
    public partial class App : Application
    {
    }
}
