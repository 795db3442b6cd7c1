namespace Privenex.Domain.Vectors
{
    /// <summary>
    /// Which vectors the area probes display; the names match DisplayedVectorTypeDto.
    /// </summary>
    public enum DisplayedVectorType
    {
        None,
        Displacement,
        Strain,
        Velocity,
        Acceleration,
    }
}
