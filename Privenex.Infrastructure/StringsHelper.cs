using System.Globalization;
using System.Resources;

namespace Privenex.Infrastructure
{
    public static class StringsHelper
    {
        /// <summary>
        /// The resource in the default (invariant) language, as log messages are written; the name
        /// itself when the resource is missing.
        /// </summary>
        public static string GetDefault(this ResourceManager resourceManager, string resourceName) =>
            resourceManager.GetString(resourceName, CultureInfo.InvariantCulture) ?? resourceName;
    }
}
