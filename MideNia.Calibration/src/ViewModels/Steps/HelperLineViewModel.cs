/*
 * Holds one helper line of a named rectangle, with its orientation, its coordinate and the unit
 * used for display text.
 */
using Utils.Common.Extensions;

namespace MideNia.Calibration.ViewModels.Steps
{
    public class HelperLineViewModel
    {
        private readonly string _lengthUnit;

        public HelperLineViewModel(
            string rectangleName,
            HelperLineOrientation orientation,
            decimal coordinate,
            string lengthUnit
        )
        {
            RectangleName = rectangleName;
            Orientation = orientation;
            Coordinate = coordinate;
            _lengthUnit = lengthUnit;
        }

        public string RectangleName { get; }

        public HelperLineOrientation Orientation { get; }

        public decimal Coordinate { get; }

        /// <summary>
        /// Example: "R1", coordinate 12.5 and unit "mm" give "R1: &lt;orientation description&gt; =
        /// 12.5mm", with no space before the unit.
        /// </summary>
        public override string ToString() 
            => $"{RectangleName}: {Orientation.GetDescription()} = {Coordinate}{_lengthUnit}";
    }
}
