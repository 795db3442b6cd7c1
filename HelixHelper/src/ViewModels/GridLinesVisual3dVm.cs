/*
 * Lays out one grid plane on a box around a model: a center on one box face, a length and width
 * along two axis directions, two origin lines through a given point, and billboard text labels
 * along two edges. Update places the grid from a bounding box and a major spacing, then the origin
 * lines, then the labels, in that order because each step reads what the one before it set.
 * SetCameraDirection decides from the plane normal whether the plane is shown. It also keeps the
 * model-view-projection matrix that the labels use for screen alignment. Labels are rebuilt after
 * every Update, camera change or custom-label change, and stay empty until the plane is visible
 * and a usable matrix has been given.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixHelper.Extensions;
using HelixToolkit.Wpf;
using PropertyChanged;

namespace HelixHelper.ViewModels
{
	[AddINotifyPropertyChangedInterface]
	public class GridLinesVisual3dVm
	{
		#region constructor

		public GridLinesVisual3dVm(Vector3D lengthDirection, Vector3D widthDirection, Vector3D normal)
		{
			// Frozen brushes cannot be modified afterwards and can be shared by the two LineColor
			// choices without change tracking.
			_lightColorBrush.Freeze();
			_darkColorBrush.Freeze();

			this.LengthDirection = lengthDirection;
			this.WidthDirection = widthDirection;
			this.Normal = normal;

			// Each axis colour channel is 75 + 75 * the direction component; for direction (0, 1,
			// 0) this gives RGB(75, 150, 75).
			var lengthAxisColor = Color.FromRgb((byte)(75 + 75 * lengthDirection.X),
				(byte)(75 + 75 * lengthDirection.Y),
				(byte)(75 + 75 * lengthDirection.Z));

			var widthAxisColor = Color.FromRgb((byte)(75 + 75 * widthDirection.X),
				(byte)(75 + 75 * widthDirection.Y),
				(byte)(75 + 75 * widthDirection.Z));

			OriginAtLengthBrush = new SolidColorBrush(lengthAxisColor);
			OriginAtLengthBrush.Freeze();

			OriginAtWidthBrush = new SolidColorBrush(widthAxisColor);
			OriginAtWidthBrush.Freeze();
		}
		#endregion // constructor

		#region variables

		//--------------------------------------------

		private bool _backPlaneVisible;
		private bool _rightPlaneVisible;
		private bool _downPlaneVisible;
		private Vector3D _cameraDirection;
		/// <summary>
		/// Light gray is used for the grid lines while the plane faces the camera, gray otherwise
		/// (see LineColor).
		/// </summary>
		private readonly System.Windows.Media.Brush _lightColorBrush = new SolidColorBrush(Colors.LightGray);
		private readonly System.Windows.Media.Brush _darkColorBrush = new SolidColorBrush(Colors.Gray);
		/// <summary>
		/// Starting as Rect3D.Empty makes the first Update with a real box pass the equality check
		/// in Update.
		/// </summary>
		private Rect3D _boundingBox = Rect3D.Empty;
		/// <summary>
		/// Label values are divided by this per-axis scale to turn scene coordinates back into
		/// model units.
		/// </summary>
		private Point3D _modelScale = Media3dExtensions.OnePoint;
        /// <summary>
        /// The identity matrix counts as "no matrix yet" in IsMvpMatrixValid, so no labels are
        /// produced until SetCameraDirection supplies another one.
        /// </summary>
        private Matrix3D _mvpMatrix = Matrix3D.Identity;

        //--------------------------------------------

        // Read-only public
        public System.Windows.Media.Brush LineColor => AreOriginLinesAndLabelsVisible ? _lightColorBrush : _darkColorBrush;
		public Vector3D LengthDirection { get; }
		public Vector3D WidthDirection { get; }
		public Vector3D Normal { get; }

		//--------------------------------------------

		// Serious dependants
		public bool IsVisible { get; private set; }

		/// <summary>
		/// Set together with IsVisible in SetCameraDirection; it gates the labels and picks the
		/// LineColor brush.
		/// </summary>
		public bool AreOriginLinesAndLabelsVisible { get; private set; }

		/// <summary>
		/// Lies on the box face opposite the normal, centered in the other two axes (see
		/// UpdateGridLines).
		/// </summary>
		public Point3D Center { get; private set; }

		public double Length { get; private set; }

		public double Width { get; private set; }

		/// <summary>
		/// With MajorDistance 10 this is 0.05, OriginLineDiameter is 0.125 and MinorDistance is 2.
		/// </summary>
		public double Thickness => MajorDistance * 0.005;

		/// <summary>
		/// Stays 1 until the first Update supplies a spacing.
		/// </summary>
		public double MajorDistance { get; private set; } = 1;

		// Dependants
		public double MinorDistance => MajorDistance * 0.2;
		public double OriginLineDiameter => Thickness * 2.5;

		public System.Windows.Media.Brush OriginAtLengthBrush { get; }

		public Point3D OriginAtLengthStartPoint { get; private set; }

		public Point3D OriginAtLengthEndPoint { get; private set; }

		public System.Windows.Media.Brush OriginAtWidthBrush { get; }

		public Point3D OriginAtWidthStartPoint { get; private set; }

		public Point3D OriginAtWidthEndPoint { get; private set; }

		/// <summary>
		/// Replaced by a new list on each rebuild rather than changed in place.
		/// </summary>
		public IList<BillboardTextItem> Labels { get; private set; } = Array.Empty<BillboardTextItem>();

		internal string LengthUnitName { get; private set; } = string.Empty;

		internal string WidthUnitName { get; private set; } = string.Empty;

		internal string LengthAxisDescription { get; private set; } = string.Empty;

		internal string WidthAxisDescription { get; private set; } = string.Empty;

		/// <summary>
		/// Null means every tick shows its formatted number.
		/// </summary>
		internal IDictionary<double, string>? LengthCustomLabels { get; private set; } = null;

		internal IDictionary<double, string>? WidthCustomLabels { get; private set; } = null;
		#endregion // variables

		#region methods

		// Obligatories
		public void SetUnitName(string unitName)
		{
			// Uses the same unit for both axes.
			LengthUnitName = WidthUnitName = unitName;
		}

		public void SetUnitNames(string lengthUnitName, string widthUnitName)
		{
			LengthUnitName = lengthUnitName;
			WidthUnitName = widthUnitName;
		}

		public void SetAxisDescriptions(string lengthAxisDescription, string widthAxisDescription)
		{
			LengthAxisDescription = lengthAxisDescription;
			WidthAxisDescription = widthAxisDescription;
		}

		/// <summary>
		/// Keys are matched by exact double equality against the raw value computed for each tick
		/// in EnumerateLabels, before it is rounded for display.
		/// </summary>
		public void SetCustomLabels(IDictionary<double, string> lengthCustomLabels, IDictionary<double, string> widthCustomLabels)
		{
			LengthCustomLabels = lengthCustomLabels;
			WidthCustomLabels = widthCustomLabels;
			// Rebuilds the labels at once so the new texts appear without waiting for another
			// Update.
			UpdateLabels();
		}

		public void ClearCustomLabels()
		{
			LengthCustomLabels = null;
			WidthCustomLabels = null;
			UpdateLabels();
		}

		public void Update(Rect3D boundingBox, Point3D modelScale, Point3D originPoint, double majorDistance)
		{
			// Only the box is compared, so a call with the same box but a new scale, origin or
			// spacing changes nothing.
			if (_boundingBox.Equals(boundingBox))
				return;

			this._boundingBox = boundingBox;
			this._modelScale = modelScale;
			// Grid lines go first because the origin lines and labels read Center, Length, Width
			// and MajorDistance.
			UpdateGridLines(boundingBox, majorDistance);
			UpdateOriginLines(originPoint);
			UpdateLabels();
		}

		/// <summary>
		/// Shows the plane when it faces the camera, that is when it lies on the far side of the
		/// box, and keeps the projection that places the labels. Each plane-visibility flag says
		/// that the camera looks towards the minimum of that axis (X back, Y right, Z down), so the
		/// labels go to the nearer edge.
		/// </summary>
		public void SetCameraDirection(Vector3D cameraDirection, Matrix3D mvpMatrix)
		{
			_cameraDirection = cameraDirection;
			_mvpMatrix = mvpMatrix;
			_backPlaneVisible = cameraDirection.X < 0;
			_rightPlaneVisible = cameraDirection.Y < 0;
			_downPlaneVisible = cameraDirection.Z < 0;
			// The plane is shown when its normal points against the view direction: camera (0, 0,
			// -1) with normal (0, 0, 1) gives -1, so it is visible, while the plane with normal
			// (0, 0, -1) is hidden.
			IsVisible = Vector3D.DotProduct(cameraDirection, Normal) < 0;
			AreOriginLinesAndLabelsVisible = IsVisible;
			// Both the side flags and the matrix feed label placement, so the labels are rebuilt
			// here.
			UpdateLabels();
		}

		void UpdateGridLines(Rect3D boundingBox, double majorDistance)
		{
			// When this throws from Update, the new box and scale are already stored, so a
			// repeated call with the same box returns early.
			if (majorDistance <= 0)
				throw new ArgumentException("Logic error - majorDistance must be positive.");

			double x;
			// A positive normal component puts the plane on the box minimum, a negative one on the
			// maximum, and zero centers it; for a box with X = 0 and SizeX = 10, normal (1, 0, 0)
			// gives x = 0 and normal (0, 0, 1) gives x = 5.
			if (Normal.X > 0)
				x = boundingBox.X;
			else if (Normal.X < 0)
				x = boundingBox.X + boundingBox.SizeX;
			else
				x = boundingBox.X + boundingBox.SizeX * 0.5;

			double y;
			if (Normal.Y > 0)
				y = boundingBox.Y;
			else if (Normal.Y < 0)
				y = boundingBox.Y + boundingBox.SizeY;
			else
				y = boundingBox.Y + boundingBox.SizeY * 0.5;

			double z;
			if (Normal.Z > 0)
				z = boundingBox.Z;
			else if (Normal.Z < 0)
				z = boundingBox.Z + boundingBox.SizeZ;
			else
				z = boundingBox.Z + boundingBox.SizeZ * 0.5;

			Center = new Point3D(x, y, z);
			MajorDistance = majorDistance;
			// Projects the box size onto the direction; for (0, 1, 0) this is SizeY.
			Length = boundingBox.SizeX * LengthDirection.X + boundingBox.SizeY * LengthDirection.Y + boundingBox.SizeZ * LengthDirection.Z;
			Width = boundingBox.SizeX * WidthDirection.X + boundingBox.SizeY * WidthDirection.Y + boundingBox.SizeZ * WidthDirection.Z;
		}

		void UpdateOriginLines(Point3D originPoint)
		{
			// Runs the full Length along LengthDirection through Center, shifted along
			// WidthDirection by the origin's offset; for normal (0, 0, 1), a 0..10 box and origin
			// (2, 3, 7) it goes from (0, 3, 0) to (10, 3, 0).
			OriginAtLengthStartPoint = new Point3D(
				Center.X - Length * LengthDirection.X * 0.5 + (originPoint.X - Center.X) * WidthDirection.X,
				Center.Y - Length * LengthDirection.Y * 0.5 + (originPoint.Y - Center.Y) * WidthDirection.Y,
				Center.Z - Length * LengthDirection.Z * 0.5 + (originPoint.Z - Center.Z) * WidthDirection.Z
			);

			OriginAtLengthEndPoint = new Point3D(
				Center.X + Length * LengthDirection.X * 0.5 + (originPoint.X - Center.X) * WidthDirection.X,
				Center.Y + Length * LengthDirection.Y * 0.5 + (originPoint.Y - Center.Y) * WidthDirection.Y,
				Center.Z + Length * LengthDirection.Z * 0.5 + (originPoint.Z - Center.Z) * WidthDirection.Z
			);

			// The same construction with the roles swapped; in the example above it goes from (2,
			// 0, 0) to (2, 10, 0).
			OriginAtWidthStartPoint = new Point3D(
				Center.X - Width * WidthDirection.X * 0.5 + (originPoint.X - Center.X) * LengthDirection.X,
				Center.Y - Width * WidthDirection.Y * 0.5 + (originPoint.Y - Center.Y) * LengthDirection.Y,
				Center.Z - Width * WidthDirection.Z * 0.5 + (originPoint.Z - Center.Z) * LengthDirection.Z
			);

			OriginAtWidthEndPoint = new Point3D(
				Center.X + Width * WidthDirection.X * 0.5 + (originPoint.X - Center.X) * LengthDirection.X,
				Center.Y + Width * WidthDirection.Y * 0.5 + (originPoint.Y - Center.Y) * LengthDirection.Y,
				Center.Z + Width * WidthDirection.Z * 0.5 + (originPoint.Z - Center.Z) * LengthDirection.Z
			);
		}

		void UpdateLabels()
		{
			var labels = new List<BillboardTextItem>();
			// Leaves an empty list when the plane is hidden or no usable matrix is set.
			if (AreOriginLinesAndLabelsVisible && IsMvpMatrixValid)
			{
				// Length labels sit along an edge offset across the width, so the side size is
				// Width.
				var lengthLabels = EnumerateLabels(Length, LengthDirection, Width, WidthDirection, LengthUnitName, LengthAxisDescription);
				labels.AddRange(lengthLabels);

				var widthLabels = EnumerateLabels(Width, WidthDirection, Length, LengthDirection, WidthUnitName, WidthAxisDescription);
				labels.AddRange(widthLabels);
			}

			Labels = labels;
		}

		/// <summary>
		/// M11 being NaN marks a matrix that cannot place labels.
		/// </summary>
		bool IsMvpMatrixValid => !_mvpMatrix.IsIdentity && !double.IsNaN(_mvpMatrix.M11);

		IEnumerable<BillboardTextItem> EnumerateLabels(
			double mainSize, Vector3D mainDirection,
			double sideSize, Vector3D sideDirection,
			string unitName, string axisDescription)
		{
			// Moves half the side size to one edge, the flag choosing which; for normal (0, 0, 1)
			// with width 10 along Y and center Y 5, the length labels sit at Y 10 when
			// _rightPlaneVisible is set and at Y 0 otherwise.
			var labelCenterPosition = new Point3D(
				_backPlaneVisible ? Center.X + sideSize * sideDirection.X * 0.5 : Center.X - sideSize * sideDirection.X * 0.5,
				_rightPlaneVisible ? Center.Y + sideSize * sideDirection.Y * 0.5 : Center.Y - sideSize * sideDirection.Y * 0.5,
				_downPlaneVisible ? Center.Z + sideSize * sideDirection.Z * 0.5 : Center.Z - sideSize * sideDirection.Z * 0.5
			);

			// Comparing the projected edge point with the projected plane center tells which way
			// the edge lies on screen.
			var coverPoint = _mvpMatrix.Transform(Center);
			var viewPoint = _mvpMatrix.Transform(labelCenterPosition);

			// A label projected right of the center is left-aligned so its text extends further
			// right, away from the plane; the vertical choice works the same way.
			var horizontalAlignment = viewPoint.X >= coverPoint.X ? HorizontalAlignment.Left : HorizontalAlignment.Right;
			var verticalAlignment = viewPoint.Y > coverPoint.Y ? VerticalAlignment.Top : VerticalAlignment.Bottom;

			if (!string.IsNullOrEmpty(axisDescription))
			{
				// The description sits half a major spacing further out than the tick labels, on
				// the same side.
				var descriptionPosition = new Point3D(
					_backPlaneVisible ? labelCenterPosition.X + sideDirection.X * MajorDistance * 0.5 : labelCenterPosition.X - sideDirection.X * MajorDistance * 0.5,
					_rightPlaneVisible ? labelCenterPosition.Y + sideDirection.Y * MajorDistance * 0.5 : labelCenterPosition.Y - sideDirection.Y * MajorDistance * 0.5,
					_downPlaneVisible ? labelCenterPosition.Z + sideDirection.Z * MajorDistance * 0.5 : labelCenterPosition.Z - sideDirection.Z * MajorDistance * 0.5
				);

				yield return new BillboardTextItem
				{
					Position = descriptionPosition,
					Text = axisDescription,
					HorizontalAlignment = horizontalAlignment,
					VerticalAlignment = verticalAlignment
				};
			}

			// Ticks start at one end of the edge and advance along mainDirection.
			var labelStartPosition = labelCenterPosition - mainSize * mainDirection * 0.5;
			var customLabels = mainDirection == LengthDirection ? LengthCustomLabels : WidthCustomLabels;
			var offset = 0.0;
			// With mainSize 10 and MajorDistance 3 the offsets are 0, 3, 6 and 9, so the far end
			// gets a tick only when the size is a multiple of the spacing.
			while (offset <= mainSize)
			{
				var itemPosition = labelStartPosition + mainDirection * offset;

				// Takes the coordinate along the main axis in model units; position X = 6,
				// direction (1, 0, 0) and scale X = 2 give 3.
				var value = itemPosition.X * mainDirection.X / _modelScale.X +
					itemPosition.Y * mainDirection.Y / _modelScale.Y +
					itemPosition.Z * mainDirection.Z / _modelScale.Z;

				// Shows at most three decimals: 2.5 becomes "2.5" and 1/3 becomes "0.333",
				// followed by the unit name.
				var labelValue = $"{value:0.###}{unitName}";
				if (customLabels != null && customLabels.TryGetValue(value, out var customLabel))
				{
					labelValue = customLabel;
				}

				yield return new BillboardTextItem
				{
					Position = itemPosition,
					Text = labelValue,
					HorizontalAlignment = horizontalAlignment,
					VerticalAlignment = verticalAlignment
				};

				// The loop ends only because MajorDistance is positive, which is either its
				// starting value 1 or a value UpdateGridLines has checked.
				offset += MajorDistance;
			}
		}
		#endregion // methods

		#region helpers

		// Create a set of all 6 planes aligned with XY, YZ and ZX axes.
		public static GridLinesVisual3dVm[] CreateDefault() => new[]
		{
			// z-y
			new GridLinesVisual3dVm(new Vector3D(0, 1, 0), new Vector3D(0, 0, 1), new Vector3D(1, 0, 0)),
			new GridLinesVisual3dVm(new Vector3D(0, 1, 0), new Vector3D(0, 0, 1), new Vector3D(-1, 0, 0)),

			// x-z
			new GridLinesVisual3dVm(new Vector3D(0, 0, 1), new Vector3D(1, 0, 0), new Vector3D(0, 1, 0)),
			new GridLinesVisual3dVm(new Vector3D(0, 0, 1), new Vector3D(1, 0, 0), new Vector3D(0, -1, 0)),

			// x-y
			new GridLinesVisual3dVm(new Vector3D(1, 0, 0), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1)),
			new GridLinesVisual3dVm(new Vector3D(1, 0, 0), new Vector3D(0, 1, 0), new Vector3D(0, 0, -1))
		};
		#endregion // helpers
	}
}
