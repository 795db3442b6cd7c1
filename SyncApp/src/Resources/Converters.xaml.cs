/*
 * Code-behind for the resource dictionary of converters; its constructor is empty.
 */
using System.Windows;
using System.Windows.Resources;

namespace SyncApp.Resources;

public partial class Converters : ResourceDictionary
{
    public Converters()
    {
    }
}
