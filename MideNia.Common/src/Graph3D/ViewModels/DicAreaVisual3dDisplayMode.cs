namespace MideNia.Common.Graph3D.ViewModels
{
    /// <summary>
    /// What a DIC area shows in the 3-D graph: the image, the color map, or both (Default).
    /// </summary>
    public enum DicAreaVisual3dDisplayMode
    {
        Default,
        ImageOnly,
        ColorMapOnly
    }
}
