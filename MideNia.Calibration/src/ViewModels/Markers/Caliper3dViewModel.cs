/*
 * Keeps a 3D caliper line in step between world coordinates and pixel points in the image of one
 * camera pair. SetFromDto loads a Line3D, stores its world ends as they are and projects them into
 * the camera image through the mapper, and TryCreateDto turns the stored world ends back into a
 * Line3D. Edits arrive through the explicit ILineMarkerViewModel setters. These reject points from
 * another camera, turn each accepted pixel point into a world point through
 * ComputedProbeViewModel.GetCachedPoint, and raise PropertyChanged so bound views update. The
 * adjusted flags decide whether the unedited end is re-derived the same way.
 */
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Markers
{
    public class Caliper3dViewModel : ICaliper3dViewModel, ILineMarkerViewModel, INotifyPropertyChanged, ITemplatedMarkerViewModel
    {
        /// <summary>
        /// The only camera index whose points the setters accept, and the camera into which
        /// SetFromDto projects world points.
        /// </summary>
        private readonly int _cameraPairIndex;

        /// <summary>
        /// Side length of the square correspondence-finder template; TemplateWidth and
        /// TemplateHeight both read it.
        /// </summary>
        private int _correspondenceFinderTemplateSide;
        private bool _showCorrespondenceFinderTemplateSide = true;

        #region Side caliper

        /// <summary>
        /// World-space ends read by TryCreateDto: they hold the DTO values verbatim after
        /// SetFromDto and the GetCachedPoint results after an edit.
        /// </summary>
        private Point3D?              _worldStartPt;
        private Point3D?              _worldEndPt;
        /// <summary>
        /// False after SetFromDto, true once that end has gone through GetCachedPoint; while false,
        /// an edit of the other end re-derives this one too.
        /// </summary>
        private bool                  _startPtAdjusted, _endPtAdjusted;
        private string? _name;

        #endregion Side caliper

        /// <summary>
        /// Pixel-space ends shown on the canvas; IsValid and LengthPx are computed from them.
        /// </summary>
        private CameraPointPx? _startPoint;
        private CameraPointPx? _endPoint;


        public Caliper3dViewModel(IDisplayCoordinatesMapper mapper, int cameraPairIndex, int templateSide)
        {
            CoordinatesMapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _cameraPairIndex = cameraPairIndex;
            _correspondenceFinderTemplateSide = templateSide;
        }

        #region ITemplatedMarkerViewModel

        public IDisplayCoordinatesMapper CoordinatesMapper { get; }
        public int TemplateWidth => _correspondenceFinderTemplateSide;
        public int TemplateHeight => _correspondenceFinderTemplateSide;

        /// <summary>
        /// Nullable for the interface but stored as int: an equal value returns early and null
        /// throws ArgumentNullException. A change also notifies TemplateWidth and TemplateHeight
        /// because all three read the same field.
        /// </summary>
        public int? CorrespondenceFinderTemplateSide
        {
            get => _correspondenceFinderTemplateSide;
            set
            {
                if (int.Equals(CorrespondenceFinderTemplateSide, value))
                    return;
                _correspondenceFinderTemplateSide = value ?? throw new ArgumentNullException(nameof(value));
                OnPropertyChanged(nameof(TemplateWidth));
                OnPropertyChanged(nameof(TemplateHeight));
                OnPropertyChanged(nameof(CorrespondenceFinderTemplateSide));
            }
        }

        /// <summary>
        /// Explicit implementation, reachable only through ITemplatedMarkerViewModel; starts out
        /// true.
        /// </summary>
        bool ITemplatedMarkerViewModel.ShowCorrespondenceFinderTemplateSide
        {
            get => _showCorrespondenceFinderTemplateSide;
            set
            {
                if (_showCorrespondenceFinderTemplateSide == value)
                    return;
                _showCorrespondenceFinderTemplateSide = value;
                OnPropertyChanged(nameof(ITemplatedMarkerViewModel.ShowCorrespondenceFinderTemplateSide));
            }
        }

        #endregion ITemplatedMarkerViewModel

        #region ILineMarkerViewModel
        public string? Name
        {
            get => _name;
            set
            {
                // Ordinal comparison, so a change of letter case alone counts as a change and is
                // notified.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Plain auto-property; changing it raises no PropertyChanged.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        public bool IsValid => StartPoint != null && EndPoint != null;
        public CameraPointPx? StartPoint
        {
            get => _startPoint;
            private set
            {
                // The field is written before any notification, so every listener already sees the
                // new value; IsValid and LengthPx depend on it and are notified as well.
                if (Nullable.Equals(_startPoint, value))
                    return;

                _startPoint = value;
                OnPropertyChanged(nameof(IsValid));
                OnPropertyChanged(nameof(LengthPx));
                OnPropertyChanged(nameof(StartPoint));
            }
        }

        public CameraPointPx? EndPoint
        {
            get => _endPoint;
            private set
            {
                if (Nullable.Equals(_endPoint, value))
                    return;

                _endPoint = value;
                OnPropertyChanged(nameof(IsValid));
                OnPropertyChanged(nameof(LengthPx));
                OnPropertyChanged(nameof(EndPoint));
            }
        }

        /// <summary>
        /// A caliper has no vector points, so both always return null.
        /// </summary>
        public CameraPointPx? StartVectorPoint => null;
        public CameraPointPx? EndVectorPoint => null;
        public double LengthPx
        {
            get
            {
                // Throws rather than returning a default when either end is missing, so callers
                // check IsValid first.
                if (!StartPoint.HasValue || !EndPoint.HasValue)
                    throw new InvalidOperationException($"Both {nameof(StartPoint)} and {nameof(EndPoint)} must be specified.");

                return StartPoint.Value.PointPx.DistanceTo(EndPoint.Value.PointPx);
            }
        }
        #endregion

        #region ILineMarkerViewModel methods

        void ILineMarkerViewModel.SetStartPoint(CameraPointPx? startPoint)
        {
            // Also true for a null point, because null never equals the index, so null is rejected
            // like a point from another camera. Rejection stores nothing and only re-raises
            // StartPoint, so bound views read back the unchanged value.
            if (startPoint?.CameraIndex != _cameraPairIndex)
            {
                OnPropertyChanged(nameof(StartPoint));
                return;
            }
            SetStartPoint(startPoint);

            // On the first edit after SetFromDto the end's world value still comes from the DTO;
            // passing its current pixel point through SetEndPoint re-derives it by the same
            // GetCachedPoint path and marks it adjusted.
            if (!_endPtAdjusted)
                SetEndPoint(EndPoint);
        }

        void ILineMarkerViewModel.SetEndPoint(CameraPointPx? endPoint)
        {
            if (endPoint?.CameraIndex != _cameraPairIndex)
            {
                OnPropertyChanged(nameof(EndPoint));
                return;
            }
            SetEndPoint(endPoint);

            // Mirror of the start case: the start is re-derived only while it is still unadjusted.
            if (!_startPtAdjusted)
                SetStartPoint(StartPoint);
        }

        void ILineMarkerViewModel.SetBothEndPoints(CameraPointPx? startPoint, CameraPointPx? endPoint)
        {
            // Both points must belong to this camera, and null fails too; otherwise nothing is
            // stored and both properties are re-notified.
            if (startPoint?.CameraIndex != _cameraPairIndex ||
                endPoint?.CameraIndex != _cameraPairIndex)
            {
                OnPropertyChanged(nameof(StartPoint));
                OnPropertyChanged(nameof(EndPoint));

                return;
            }

            // The two world points are computed concurrently, and each lambda writes only its own
            // field and its own captured parameter, which GetCachedPoint may replace through ref.
            // Parallel.Invoke returns only after both finish, so the setters below see the final
            // values and raise PropertyChanged on the calling thread.
            Parallel.Invoke(
                () => _worldStartPt = ComputedProbeViewModel.GetCachedPoint(CoordinatesMapper, ref startPoint, false),
                () => _worldEndPt = ComputedProbeViewModel.GetCachedPoint(CoordinatesMapper, ref endPoint, false));

            StartPoint = startPoint;
            EndPoint = endPoint;
            // Both ends now come from GetCachedPoint, so neither needs re-deriving on a later
            // single-end edit.
            _startPtAdjusted = _endPtAdjusted = true;
        }

        #endregion

        /// <summary>
        /// Stores the world ends verbatim and projects them into this camera; clearing the flags
        /// makes the first later edit re-derive the other end.
        /// </summary>
        public void SetFromDto(Line3D dto)
        {
            _worldStartPt = dto.Pt0;
            StartPoint = CoordinatesMapper.WorldToCameraImage(dto.Pt0, _cameraPairIndex);
            _worldEndPt = dto.Pt1;
            EndPoint = CoordinatesMapper.WorldToCameraImage(dto.Pt1, _cameraPairIndex);
            _startPtAdjusted = _endPtAdjusted = false;
        }

        /// <summary>
        /// Stays null until both world ends are known.
        /// </summary>
        public Line3D? TryCreateDto()
        {
            if (!_worldStartPt.HasValue || !_worldEndPt.HasValue)
                return null;

            return new Line3D(_worldStartPt.Value, _worldEndPt.Value);
        }

        private void SetStartPoint(CameraPointPx? startPoint)
        {
            // GetCachedPoint takes the pixel point by ref, so StartPoint stores whatever value it
            // leaves there, which need not be the argument as passed.
            _worldStartPt = ComputedProbeViewModel.GetCachedPoint(CoordinatesMapper, ref startPoint, false);
            StartPoint = startPoint;
            _startPtAdjusted = true;
        }

        private void SetEndPoint(CameraPointPx? endPoint)
        {
            _worldEndPt = ComputedProbeViewModel.GetCachedPoint(CoordinatesMapper, ref endPoint, false);
            EndPoint = endPoint;
            _endPtAdjusted = true;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Every call in this class names the property explicitly; CallerMemberName only fills in
        /// when no name is given.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
        }
    }
}
