namespace Privenex.Application.Requests.PostProcessMeasurement.Dtos
{
    /// <summary>
    /// How the values of DIC areas are exported.
    /// </summary>
    public enum DicAreaExportTypeDto
    {
        Basic,
        Advanced
    }
}
