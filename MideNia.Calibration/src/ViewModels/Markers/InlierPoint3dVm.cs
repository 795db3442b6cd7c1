/*
 * Describes one inlier point of a 3d plane for a WPF 3d view. The position is converted once, in
 * the constructor, into a read-only System.Windows.Media.Media3D point. The display size stays
 * mutable and raises PropertyChanged when it changes.
 */
using HelixHelper.Extensions;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MideNia.Calibration.ViewModels.Markers
{
    /// <summary>
    /// Data context for an inlier point of a 3d plane
    /// </summary>
    public class InlierPoint3dVm : INotifyPropertyChanged
    {
        private double _zoomInvariantSize;

        public InlierPoint3dVm(Point3D position, double zoomInvariantSize)
        {
            // Converted here so bindings get the WPF Media3D point type directly instead of
            // converting on each read.
            Position = position.ToMPoint3D();
            ZoomInvariantSize = zoomInvariantSize;
        }

        public System.Windows.Media.Media3D.Point3D Position { get; }

        public double ZoomInvariantSize
        {
            get => _zoomInvariantSize;
            set
            {
                // This is an exact double comparison, so any differing value notifies, and NaN,
                // which never equals itself, notifies on every assignment.
                if (_zoomInvariantSize == value) return;
                _zoomInvariantSize = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ZoomInvariantSize)));
            }
        }

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }

        #endregion INotifyPropertyChanged Implementation
    }
}
