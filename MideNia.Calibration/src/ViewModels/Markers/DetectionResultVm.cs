/*
 * Holds the grids that the two cameras of one named pair detected, plus an optional uniform scale
 * that raises a change when set. Both grids are required. Callers choose a grid with a bool flag,
 * and the reprojection error and orientation come from the first grid alone.
 */
using System;
using System.ComponentModel;
using Privenex.Application.Requests.Calibration.Dtos;

namespace MideNia.Calibration.ViewModels.Markers
{
    public class DetectionResultVm : INotifyPropertyChanged
    {
        private double? _uniformScale;

        public DetectionResultVm(string cameraPairName,
                                 DetectedGridDto firstDetectedGrid,
                                 DetectedGridDto secondDetectedGrid)
        {
            CameraPairName = cameraPairName;
            FirstDetectedGrid = firstDetectedGrid ?? throw new ArgumentNullException(nameof(firstDetectedGrid));
            SecondDetectedGrid = secondDetectedGrid ?? throw new ArgumentNullException(nameof(secondDetectedGrid));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string CameraPairName { get; }
        public DetectedGridDto FirstDetectedGrid { get; }
        public DetectedGridDto SecondDetectedGrid { get; }

        /// <summary>
        /// Only the first grid's average is reported, and the second grid's error plays no part.
        /// </summary>
        public double ReprojectionError => FirstDetectedGrid.AvgReprojectionError;

        public double? UniformScale
        {
            get => _uniformScale;
            set
            {
                // Nullable.Equals treats two nulls as equal and null as different from any value,
                // so clearing a set scale raises one change.
                if (Nullable.Equals(_uniformScale, value)) return;
                _uniformScale = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UniformScale)));
            }
        }

        public DetectedGridDto GetDetectedGrid(bool isFirst)
        {
            return isFirst ? FirstDetectedGrid : SecondDetectedGrid;
        }

        /// <summary>
        /// CoordInfo is passed through as is and may be null, as GetOrientation's null check
        /// allows.
        /// </summary>
        public CoordinateSystemPointsDto GetCoordinateSystemPoints(bool isFirst)
        {
            var detectedGrid = GetDetectedGrid(isFirst);
            return detectedGrid.CoordInfo;
        }

        public CoordinateSystemOrientation GetOrientation()
        {
            // The default is Right when the first grid has no coordinate information.
            return FirstDetectedGrid.CoordInfo?.Orientation ?? CoordinateSystemOrientation.Right;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
