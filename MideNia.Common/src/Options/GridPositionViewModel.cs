/*
 * Lets a view choose where a grid sits (on the sample, in the clamps, or on a reference plane) and
 * enter the specimen and grid thicknesses, then computes the grid's offset from them. A change to
 * the position or to either thickness raises GridOffsetChanged, so listeners can call
 * GetGridOffset again. A position change also reloads the illustration image and refreshes the
 * description and specimen-thickness visibility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;
using PropertyChanged;
using Utils.Common.Extensions;

namespace MideNia.Common.Options
{
    public class GridPositionViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The Position setter accepts only these three values, and they also form the choice list.
        /// NoGrid is excluded.
        /// </summary>
        private static readonly IReadOnlyList<GridPosition> SupportedPositions = new[]
        {
            GridPosition.GridOnSample,
            GridPosition.GridInClamps,
            GridPosition.GridOnReferencePlane
        };

        public static IReadOnlyList<GridPositionItem> AvailableGridPositions { get; } =
                SupportedPositions
                    .Select(x => new GridPositionItem(x))
                    .ToList();

        private GridPosition _position;
        /// <summary>
        /// The specimen thickness starts at 5 so that the GridOnSample offset has a positive
        /// specimen term. The grid thickness starts at 0 and must be set before GetGridOffset
        /// succeeds.
        /// </summary>
        private double _specimenThickness = 5;
        private double _gridThickness;
        private BitmapImage? _image;

        /// <summary>
        /// If position equals the enum's default value, the setter's equality check returns early
        /// and Image stays null.
        /// </summary>
        public GridPositionViewModel(GridPosition position)
        {
            Position = position;
        }

        public GridPosition Position
        {
            get => _position;
            set
            {
                if (_position == value)
                {
                    return;
                }

                // This check runs before any state changes, so an unsupported value throws without
                // raising events.
                if (!SupportedPositions.Contains(value))
                {
                    throw new InvalidOperationException("Logic error - the selected grid position is not applicable here.");
                }

                _position = value;

                // explictly raise the dependent properties because the code
                // is not bound hard to the properties (an they are not "dependent" attributed either)
                OnPropertyChanged(nameof(PositionString));
                OnPropertyChanged(nameof(IsSpecimenThicknessVisible));
                OnPropertyChanged(nameof(Position));
                Image = LoadImageForPosition(value);

                // GridOffsetChanged is raised last, after the notifications and the image reload.
                GridOffsetChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string PositionString => Position.GetDescription();

        public BitmapImage? Image
        {
            get => _image;
            private set
            {
                if (Equals(_image, value))
                {
                    return;
                }

                _image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        public double SpecimenThickness
        {
            get => _specimenThickness;
            set
            {
                if (_specimenThickness == value)
                {
                    return;
                }

                // Zero or negative input is ignored silently, keeping the previous value, so the
                // specimen thickness stays positive.
                if (value <= 0)
                {
                    return;
                }

                _specimenThickness = value;
                OnPropertyChanged(nameof(SpecimenThickness));

                GridOffsetChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public double GridThickness
        {
            get => _gridThickness;
            set
            {
                if (_gridThickness == value)
                {
                    return;
                }

                // Zero is accepted here, but GetGridOffset throws while the grid thickness is
                // zero.
                if (value < 0)
                {
                    return;
                }

                _gridThickness = value;
                OnPropertyChanged(nameof(GridThickness));

                GridOffsetChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsSpecimenThicknessVisible => Position == GridPosition.GridOnSample;

        public event EventHandler? GridOffsetChanged;

        /// <summary> Gets the offset of the grid position calibrated coordinates along the camera-grid axis (positive towards camera).
        ///           The coordinates are merely expressed in the calibrated coordinate system (i.e. the calibration origin's XY position is still the same).
        /// </summary>
        public double GetGridOffset()
        {
            if (GridThickness <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(GridThickness), "Grid thickness must be positive.");
            }

            // Example: a grid thickness of 2 and a specimen thickness of 5 give 2 + 5/2 = 4.5 on
            // the sample, 2/2 = 1 in the clamps, and 2 on the reference plane.
            return Position switch
            {
                GridPosition.GridOnSample => GridThickness + SpecimenThickness / 2,
                GridPosition.GridInClamps => GridThickness / 2,
                GridPosition.GridOnReferencePlane => GridThickness,
                GridPosition.NoGrid => throw new InvalidOperationException("Logic error - the manual option is not applicable here."),
                _ => throw new ArgumentOutOfRangeException(nameof(Position), Position, null)
            };
        }

        private static BitmapImage? LoadImageForPosition(GridPosition gridPosition)
        {
            return gridPosition switch
            {
                GridPosition.GridOnSample => LoadImage("GridOnSample.png"),
                GridPosition.GridInClamps => LoadImage("GridInClamps.png"),
                GridPosition.GridOnReferencePlane => LoadImage("GridOnReferencePlane.png"),
                GridPosition.NoGrid => throw new InvalidOperationException("Logic error - the manual option is not applicable here."),
                _ => throw new ArgumentOutOfRangeException(nameof(gridPosition), gridPosition, null)
            };
        }

        private static BitmapImage LoadImage(string fileName)
        {
            // The pack URI loads the file from the Resources folder of the MideNia.Calibration
            // assembly.
            return new BitmapImage(new Uri($"pack://application:,,,/MideNia.Calibration;component/Resources/{fileName}"));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// An immutable pair of a grid position and its description text, used to fill the list of
    /// choices.
    /// </summary>
    public class GridPositionItem
    {
        public GridPositionItem(GridPosition value)
        {
            Value = value;
            Name = value.GetDescription();
        }

        public GridPosition Value { get; }
        public string Name { get; }
    }
}
