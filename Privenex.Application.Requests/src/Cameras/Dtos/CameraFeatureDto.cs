/*
 * Immutable triple of a camera feature's current value and its allowed minimum and maximum, used
 * as the answer to the gain, frame-rate and shutter queries.
 */
namespace Privenex.Application.Requests.Cameras.Dtos
{
    public class CameraFeatureDto
    {
        #region Constructor

        /// <summary>
        /// No check that min &lt;= value &lt;= max; the three numbers are stored as given.
        /// </summary>
        public CameraFeatureDto(double value, double min, double max)
        {
            Value = value;

            Min = min;

            Max = max;
        }

        #endregion Constructor

        #region Properties

        public double Value { get; }

        public double Min { get; }

        public double Max { get; }

        #endregion Properties
    }
}
