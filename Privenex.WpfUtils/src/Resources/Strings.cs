using System.Globalization;
using System.Resources;

namespace Privenex.WpfUtils.Resources
{
    /// <summary>
    /// Texts shared by the WPF parts, looked up in Strings.resx for the current UI culture.
    /// </summary>
    public static class Strings
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ??= new ResourceManager("Privenex.WpfUtils.Resources.Strings", typeof(Strings).Assembly);

        public static CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to Error.</summary>
        public static string Error => ResourceManager.GetString(nameof(Error), Culture);

        /// <summary>Looks up a localized string similar to All files.</summary>
        public static string AllFiles => ResourceManager.GetString(nameof(AllFiles), Culture);
    }
}
