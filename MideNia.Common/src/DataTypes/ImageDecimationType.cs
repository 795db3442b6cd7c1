namespace MideNia.Common.DataTypes
{
    /// <summary>
    /// Image decimation factor, as CalibrationGridInfoDto.ResolutionDecimationFactor and
    /// ImageStreamingOptionsDto.DecimationLevel hold it (1: full resolution).
    /// </summary>
    public enum ImageDecimationType
    {
        OneToOne = 1,
        None = OneToOne
    }
}
