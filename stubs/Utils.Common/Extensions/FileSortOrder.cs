// Stand-in for Utils.Common, which no registry here serves: the order in which the files of a folder are listed.
namespace Utils.Common.Extensions
{
    /// <summary>
    /// Standard sorts file names as text, Natural compares the numbers in them by value,
    /// DescendingByCreationTime puts the newest file first.
    /// </summary>
    public enum FileSortOrder
    {
        Standard,
        Natural,
        DescendingByCreationTime
    }
}
