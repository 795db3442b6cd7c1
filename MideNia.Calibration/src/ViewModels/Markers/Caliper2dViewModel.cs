/*
 * Holds the start point, end point and label text of a 2d caliper overlay, and raises
 * PropertyChanged only when one of them actually changes. Endpoints are nullable camera-pixel
 * points, so a caliper can exist with one or both ends not yet placed.
 */
using GalriNor.Types.Calibration;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Markers
{
    /// <summary>
    /// Data context for a 2d caliper overlay
    /// </summary>
    public class Caliper2dViewModel : ICaliperViewModel
    {
        private CameraPointPx? _startPoint;
        private CameraPointPx? _endPoint;
        private string _text;

        public CameraPointPx? StartPoint
        {
            get => _startPoint;
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already empty endpoint
                // raises no event.
                if (Nullable.Equals(_startPoint, value))
                    return;

                _startPoint = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(StartPoint)));
            }
        }

        public CameraPointPx? EndPoint
        {
            get => _endPoint;
            set
            {
                if (Nullable.Equals(_endPoint, value))
                    return;

                _endPoint = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EndPoint)));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                // Ordinal comparison means case or culture differences still count as a change and
                // notify.
                if (string.Equals(_text, value, StringComparison.Ordinal))
                    return;

                _text = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Text)));
            }
        }

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local first keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }

        #endregion INotifyPropertyChanged Implementation
    }
}
