// Stand-in for Utils.Wpf (its WPF part), which no registry here serves: finds a resource (theme brushes, styles) in the running application's resources.
using System.Windows;

namespace Utils.Wpf.Common.Generic
{
    public static class LocalizableApp
    {
        /// <summary>
        /// Throws when the application holds no resource under the key.
        /// </summary>
        public static object FindResource(object resourceKey) => Application.Current.FindResource(resourceKey);
    }
}
