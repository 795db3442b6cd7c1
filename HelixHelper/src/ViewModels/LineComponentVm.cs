/*
 * Keeps the two end points of a line in a Point3DCollection and exposes them for binding with
 * change notifications. IsShown hides the line by returning null from Positions while the stored
 * points stay intact. Update and Clear overwrite both points in place and then raise notifications
 * for the start, the end and the collection. Subclasses add appearance settings and move their
 * points through Update.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;
using HelixHelper.Extensions;

namespace HelixHelper.ViewModels
{
	public class LineComponentVm : INotifyPropertyChanged
	{
		#region Constructor

		public LineComponentVm(Point3D startPosition, Point3D endPosition, double zoomInvariantMarkerSize, bool isShown)
		{
			// The collection always holds exactly two points; StartPosition reads index 0 and
			// EndPosition index 1.
			_positions = new Point3DCollection
			{
				startPosition,
				endPosition
			};
			_zoomInvariantMarkerSize = zoomInvariantMarkerSize;
			IsShown = isShown;
		}

		#endregion // Constructor

		#region Variables

		//--------------------------------------------

		private readonly Point3DCollection _positions;
		private double _zoomInvariantMarkerSize;

		//--------------------------------------------

		// Read-only.
		public Point3D StartPosition => _positions[0];

		public Point3D EndPosition => _positions[1];

		/// <summary>
		/// Returning null rather than an empty collection is what hides the line from a binding.
		/// </summary>
		public Point3DCollection Positions => IsShown ? _positions : null;

		//----------------------------------------------

		// Serious dependants.
		public virtual double ZoomInvariantMarkerSize
		{
			get => _zoomInvariantMarkerSize;
			set
			{
				// Exact equality, so only a different value raises the notification.
				if (_zoomInvariantMarkerSize == value) return;
				_zoomInvariantMarkerSize = value;
				OnPropertyChanged(nameof(ZoomInvariantMarkerSize));
			}
		}

		private bool _isShown;

		public bool IsShown
		{
			get { return _isShown; }
			set
			{
				if (_isShown == value) return;
				_isShown = value;
				// Toggling swaps Positions between the collection and null, so bindings of the
				// positions are told to read again.
				OnPropertyChanged(nameof(Positions));
				OnPropertyChanged(nameof(StartPosition));
				OnPropertyChanged(nameof(EndPosition));
				OnPropertyChanged(nameof(IsShown));
			}
		}
		#endregion // Variables

		#region Methods

		// Obligatories
		public void Clear()
		{
			// Writes Media3dExtensions.EmptyPoint into both slots and keeps the same collection
			// instance.
			_positions[0] = Media3dExtensions.EmptyPoint;
			_positions[1] = Media3dExtensions.EmptyPoint;
			CommitPositions();
		}

		public void Update(Point3D startPosition, Point3D endPosition)
		{
			_positions[0] = startPosition;
			_positions[1] = endPosition;
			CommitPositions();
		}

		/// <summary>
		/// The points change in place inside the same collection, so these notifications are what
		/// signal the move.
		/// </summary>
		void CommitPositions()
		{
			OnPropertyChanged(nameof(StartPosition));
			OnPropertyChanged(nameof(EndPosition));
			OnPropertyChanged(nameof(Positions));
		}

		// INotifyPropertyChanged observable pattern boiler plate
		public event PropertyChangedEventHandler PropertyChanged;

		// Boiler plate
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion // Methods
	}
}
