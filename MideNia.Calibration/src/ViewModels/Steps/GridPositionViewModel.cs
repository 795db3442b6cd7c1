using MideNia.Common.Options;

namespace MideNia.Calibration.ViewModels.Steps
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Windows.Media.Imaging;

    using Utils.Common;
    using Utils.Common.Extensions;

    /// <summary>
    /// A view model that wraps a <see cref="GridPosition"/> value and a related image which shows this grid
    /// positioning option in context. It also manages the grid thickness and the possible sample thickness
    /// from which we get the grid offset.
    /// </summary>
    public class GridPositionViewModel : INotifyPropertyChanged
    {
        private readonly GridPosition _position;
        /// <summary>
        /// Used only for the on-sample position, where half of it adds to the offset.
        /// </summary>
        private double _specimenThickness = 5.0;
        private double _gridThickness;

        public GridPositionViewModel(GridPosition position) : this(position, Create(position).Image)
        {
        }

        private GridPositionViewModel(GridPosition position, BitmapImage image)
        {
            _position = position;
            Image = image;
        }

        /// <summary>
        /// Text comes from the enum's Display attribute, so NoGrid, which has none, is never shown
        /// here.
        /// </summary>
        public string PositionString => _position.GetDescription();
        public BitmapImage Image { get; }
        
        /// <summary>
        /// The measured thickness of the sample in case the grid is on the sample. Defaults to 5.0mm.
        /// </summary>
        public double SpecimenThickness
        {
            get => _specimenThickness;
            set
            {
                // Equal values return early so bindings and offset listeners only hear about real
                // changes.
                if (_specimenThickness == value)
                    return;

                // Zero and negative thicknesses are ignored silently, so the previous value stays
                // and no change is raised.
                if (value <= 0.0)
                    return;
                
                _specimenThickness = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SpecimenThickness)));
                // Raised after the property notification so listeners reading the offset already
                // see the new value.
                GridOffsetChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// The thickness of the grid.
        /// </summary>
        public double GridThickness
        {
            get => _gridThickness;
            set
            {
                if (_gridThickness == value)
                    return;

                // Unlike the specimen, zero is allowed here because it is the starting value.
                if (value < 0)
                    return;
                
                _gridThickness = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GridThickness)));
                GridOffsetChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Indicates if the specimen thickness is visible or not. The specimen thickness is only editable if the
        /// user has selected the option <see cref="GridPosition.GridOnSample"/>. In all other cases we will use
        /// the grid thickness to get the grid offset.
        /// </summary>
        public bool IsSpecimenThicknessVisible => _position == GridPosition.GridOnSample;

        /// <summary>
        /// Occurs when either the grid thickness or the measured specimen thickness has changed.
        /// </summary>
        public event EventHandler GridOffsetChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Calculates the grid offset based on the provided grid position.
        /// </summary>
        public double GetGridOffset()
        {
            // A thickness of zero is accepted by the setter as the initial state, so the offset is
            // refused until a positive value has been entered.
            if (GridThickness <= 0)
                throw new ArgumentOutOfRangeException(nameof(GridThickness), "Grid thickness must be positive.");
            
            // Example: grid 0.2 and specimen 5.0 give 0.2 + 2.5 = 2.7 on the sample, 0.1 in the
            // clamps and 0.2 on the reference plane.
            return _position switch
            {
                GridPosition.GridOnSample => GridThickness + SpecimenThickness / 2.0,
                GridPosition.GridInClamps => GridThickness / 2.0,
                GridPosition.GridOnReferencePlane => GridThickness,
                GridPosition.NoGrid => throw new InvalidOperationException(
                    "Logic error - the manual option is not applicable here."),
                _ => throw new ArgumentOutOfRangeException(nameof(_position), _position, null)
            };
        }
        
        public static GridPositionViewModel Create(GridPosition gridPosition)
        {
            // Only the three positioned options get a view model with a picture; the relative
            // paths resolve against the base URI at load time.
            return gridPosition switch
            {
                GridPosition.GridOnSample => new GridPositionViewModel(GridPosition.GridOnSample, 
                    new BitmapImage(new Uri(@"../../Resources/GridOnSample.png", UriKind.Relative))),
                GridPosition.GridInClamps => new GridPositionViewModel(GridPosition.GridInClamps, 
                    new BitmapImage(new Uri(@"../../Resources/GridInClamps.png", UriKind.Relative))),
                GridPosition.GridOnReferencePlane => new GridPositionViewModel(GridPosition.GridOnReferencePlane, 
                    new BitmapImage(new Uri(@"../../Resources/GridOnReferencePlane.png", UriKind.Relative))),
                GridPosition.NoGrid => throw new InvalidOperationException(
                    "Logic error - the manual option is not applicable here."),
                _ => throw new ArgumentOutOfRangeException(nameof(gridPosition), gridPosition, null)
            };
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
