using System.ComponentModel;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    /// <summary>
    /// Where the imported images lie on the camera sensor. None and Default are the choices offered
    /// to the user: None when every image matches its camera's resolution (the full sensor), Default
    /// when they don't (the images centered on the sensor).
    /// </summary>
    public enum RecordAoiMode
    {
        [Description("Full sensor")]
        Full,

        [Description("Centered")]
        Centered,

        [Description("Custom offset")]
        Custom,

        [Description("Full sensor")]
        None = Full,

        [Description("Centered")]
        Default = Centered,
    }
}
