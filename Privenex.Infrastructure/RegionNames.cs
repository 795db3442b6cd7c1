/*
 * Region names are compile-time constants; MainContent hosts the navigated pages.
 */
namespace Privenex.Infrastructure
{
    public static class RegionNames
    {
        public const string MainContent = "MainContent";
    }
}
