/*
 * Two small bindable view models for physical sizes in a calibration step: a single length, and a
 * rectangle with width and height. Each one carries a name and a unit, builds label text for the
 * canvas with three decimals, and raises PropertyChanged only when a value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MideNia.Calibration.ViewModels.Steps
{
    public class PhysicalLengthViewModel : INotifyPropertyChanged
    {
        private double _value;

        public PhysicalLengthViewModel(string elementName, double initialValue, string physicalUnit)
        {
            ElementName = elementName;
            // Set through the property, but no handler can be attached during construction, so no
            // event is observed.
            Value = initialValue;
            PhysicalUnit = physicalUnit;
        }

        public string ElementName { get; }

        public double Value
        {
            get { return _value; }
            set
            {
                // Exact floating-point comparison. NaN never equals itself, so assigning NaN
                // always raises a notification.
                if (_value == value) return;
                _value = value;
                OnPropertyChanged();
            }
        }

        public string PhysicalUnit { get; }

        public string GetCanvasString()
        {
            // For example, Value 12.5 with unit "mm" gives "L=12.500mm"; F3 uses the current
            // culture's decimal separator.
            return $"L={Value:F3}{PhysicalUnit}";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class PhysicalRectangleViewModel : INotifyPropertyChanged
    {
        private readonly string _physicalUnit;

        private double _width;
        private double _height;

        public PhysicalRectangleViewModel(string elementName, double initialWidth, double initialHeight, string physicalUnit)
        {
            ElementName = elementName;
            Width = initialWidth;
            Height = initialHeight;
            // The unit is stored after Width and Height, which is fine because their setters never
            // read it.
            _physicalUnit = physicalUnit;
        }

        public string ElementName { get; }

        public double Width
        {
            get { return _width; }
            set
            {
                if (_width == value) return;
                _width = value;
                OnPropertyChanged();
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                if (_height == value) return;
                _height = value;
                OnPropertyChanged();
            }
        }

        public string GetWidthCanvasString()
        {
            // For example, width 5 with unit "mm" gives "X: W=5.000mm"; the height label follows
            // the same pattern with a "Y: H=" prefix.
            return $"X: W={Width:F3}{_physicalUnit}";
        }

        public string GetHeightCanvasString()
        {
            return $"Y: H={Height:F3}{_physicalUnit}";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
