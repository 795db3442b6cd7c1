namespace Privenex.Application.Requests.Settings.Dtos
{
    /// <summary>
    /// The color scale of DIC areas: linear or in discrete steps.
    /// </summary>
    public enum DicAreaColorScaleTypeDto
    {
        Linear,
        Discrete
    }
}
