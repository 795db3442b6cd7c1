// Stand-in for Utils.Common, which no registry here serves: shortens a string to a maximum length.
namespace Utils.Common.Extensions
{
    public static class StringTruncateExtensions
    {
        /// <summary>
        /// The first <paramref name="maxLength"/> characters of <paramref name="value"/>, or the whole of it when shorter.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
            => value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
    }
}
