/*
 * Code-behind class for a resource dictionary; its constructor is empty.
 */
using System.Windows;
using System.Windows.Resources;

namespace SyncApp.Resources;

public partial class App : ResourceDictionary
{
    public App()
    {
    }
}
