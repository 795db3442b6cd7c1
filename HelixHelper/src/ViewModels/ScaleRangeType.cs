namespace HelixHelper.ViewModels
{
    /// <summary>
    /// Which value range the colour scale of a probe visual spans.
    /// </summary>
    public enum ScaleRangeType
    {
        Custom,
        Unified,
        Global,
        Local
    }
}
