/*
 * Code-behind for the data templates resource dictionary; its constructor is empty.
 */
using System.Windows;
using System.Windows.Resources;

namespace SyncApp.Resources;

public partial class DataTemplates : ResourceDictionary
{
    public DataTemplates()
    {
    }
}
