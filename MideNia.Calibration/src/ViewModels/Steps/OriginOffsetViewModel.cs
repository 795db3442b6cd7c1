using System.ComponentModel;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Offset of one camera's world origin from camera 0, in length units; setting it marks it as
    /// user-edited.
    /// </summary>
    public class OriginOffsetViewModel : INotifyPropertyChanged
    {
        private double _offsetX;
        private double _offsetY;

        public OriginOffsetViewModel(string name, double initialOffsetX)
        {
            Name = name;
            // Setting the field directly keeps the default from counting as a user change.
            _offsetX = initialOffsetX;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Name { get; }


        public double OffsetX
        {
            get => _offsetX;
            set
            {
                // Re-entering the same value does not count as a change, so IsModified stays
                // false.
                if (_offsetX == value) return;
                _offsetX = value;
                // The setter raises no change notification of its own; notifications are expected
                // to be added by PropertyChanged.Fody.
                IsModified = true;
            }
        }

        public double OffsetY
        {
            get => _offsetY;
            set
            {
                if (_offsetY == value) return;
                _offsetY = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Whether the offset has been explicitly modified by the user. Once any change is done, this property is set to true.
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// Marks an offset taken over from an existing calibration as already corrected by the user.
        /// </summary>
        public void SetToManuallyCorrected() => IsModified = true;

        public GalriNor.Types.Geometry.Point2D WorldOrigin => new GalriNor.Types.Geometry.Point2D(OffsetX, OffsetY);
        
        public string GetOffsetCanvasString()
        {
            // Formats with one decimal, e.g. (1920.0;0.0).
            return $"({OffsetX:F1};{OffsetY:F1})";
        }
    }
}
