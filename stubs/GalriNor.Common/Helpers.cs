// Stand-in for GalriNor.Common, which no registry here serves: the static helper class that callers import with 'using static'; partial, so other callers' members go into new files.
namespace GalriNor.Common
{
    public static partial class Helpers
    {
    }
}
