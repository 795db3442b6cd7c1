// Stand-in for Utils.Common, which no registry here serves: natural ordering of file names (numbers compared by value).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Utils.Common.Extensions
{
    public static class NaturalOrderExtensions
    {
        /// <summary>
        /// Orders names so that the digit runs in them compare by value: "img2" before "img10".
        /// </summary>
        public static IEnumerable<string> OrderByPrivenexNumeric(this IEnumerable<string> names) =>
            names.OrderBy(name => Regex.Replace(name, @"\d+", m => m.Value.PadLeft(20, '0')), System.StringComparer.OrdinalIgnoreCase);
    }
}
