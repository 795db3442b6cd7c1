// Stand-in for Utils.Common, which no registry here serves: argument checks that throw when a required argument is missing, and a list refilled in place.
using System;

namespace Utils.Common.Validation
{
    public static class Requires
    {
        public static void NotNull<T>(T value, string parameterName) where T : class
        {
            if (value is null) throw new ArgumentNullException(parameterName);
        }
    }
}

namespace Utils.Common.Extensions
{
    public static class ListLoadExtensions
    {
        /// <summary>Replaces the list's items with the first count items of the source, reusing the list.</summary>
        public static void LoadFrom<T>(this System.Collections.Generic.List<T> list, System.Collections.Generic.IEnumerable<T> items, int count)
        {
            list.Clear();
            list.AddRange(System.Linq.Enumerable.Take(items, count));
        }
    }
}
