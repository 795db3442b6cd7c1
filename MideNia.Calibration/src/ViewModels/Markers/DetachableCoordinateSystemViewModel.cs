/*
 * Keeps a detachable coordinate system marker in step between world coordinates and pixel points
 * in one camera's image. The marker has an origin, an X-axis end, an XY-plane end, and optional
 * start points for the X axis and the XY plane. SetFromDto stores the world points as given and
 * projects each into the camera, and TryCreateDto rebuilds the DTO from the world points once the
 * required ones exist. Each explicit interface setter rejects a point from another camera and
 * turns an accepted pixel point into a world point through ComputedProbeViewModel.GetCachedPoint.
 * It then calls TryMapNotAdjustedPoints, which re-derives required points still holding loaded
 * values.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Markers
{
    public class DetachableCoordinateSystemViewModel : IDetachableCoordinateSystemViewModel, INotifyPropertyChanged, ITemplatedMarkerViewModel
    {
        private readonly IDisplayCoordinatesMapper _coordinatesMapper;
        /// <summary>
        /// Camera whose points the setters accept and into which SetFromDto projects world points.
        /// </summary>
        private readonly int _cameraPairIndex;

        /// <summary>
        /// Side of the square template; TemplateWidth and TemplateHeight both read it.
        /// </summary>
        private int _correspondenceFinderTemplateSide;
        private bool _showCorrespondenceFinderTemplateSide = true;

        #region Coordinate system

        /// <summary>
        /// World-space points that TryCreateDto writes out: DTO values verbatim after SetFromDto,
        /// GetCachedPoint results after an edit.
        /// </summary>
        private Point3D?              _worldPt0;
        private Point3D?              _worldStartPtX;
        private Point3D?              _worldEndPtX;
        private Point3D?              _worldStartPtXy;
        private Point3D?              _worldEndPtXy;
        /// <summary>
        /// Only the three required points carry a flag: false after SetFromDto, true once the point
        /// has gone through GetCachedPoint. The optional start points have no flag and are never
        /// re-derived by TryMapNotAdjustedPoints.
        /// </summary>
        private bool                  _pt0Adjusted;
        private bool                  _endPtXAdjusted;
        private bool                  _endPtXyAdjusted;

        #endregion

        /// <summary>
        /// Pixel-space points drawn on the canvas; IsValid reads the three required ones.
        /// </summary>
        private CameraPointPx? _pt0;
        private CameraPointPx? _startPtX;
        private CameraPointPx? _endPtX;
        private CameraPointPx? _startPtXy;
        private CameraPointPx? _endPtXy;

        public DetachableCoordinateSystemViewModel(IDisplayCoordinatesMapper mapper, int cameraPairIndex, int templateSide)
        {
            _coordinatesMapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _cameraPairIndex = cameraPairIndex;
            _correspondenceFinderTemplateSide = templateSide;
        }

        public IDisplayCoordinatesMapper CoordinatesMapper => _coordinatesMapper;

        /// <summary>
        /// The optional start points are not checked, which is why only the Pt0, EndPtX and EndPtXy
        /// setters notify IsValid.
        /// </summary>
        public bool IsValid => Pt0 != null && EndPtX != null && EndPtXy != null;

        #region ITemplatedMarkerViewModel

        public int TemplateWidth => _correspondenceFinderTemplateSide;
        public int TemplateHeight => _correspondenceFinderTemplateSide;

        /// <summary>
        /// Stored as int: an equal value returns early, null throws ArgumentNullException, and a
        /// change also notifies TemplateWidth and TemplateHeight since they read the same field.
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
        /// Explicit implementation, reachable only through the interface; starts out true.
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

        public CameraPointPx? Pt0
        {
            get => _pt0;
            private set
            {
                if (Nullable.Equals(_pt0, value))
                    return;

                _pt0 = value;
                OnPropertyChanged(nameof(IsValid));
                OnPropertyChanged(nameof(Pt0));
            }
        }

        /// <summary>
        /// Optional X-axis start; it does not affect IsValid, so its setter raises only its own
        /// name.
        /// </summary>
        public CameraPointPx? StartPtX
        {
            get => _startPtX;
            private set
            {
                if (Nullable.Equals(_startPtX, value))
                    return;

                _startPtX = value;
                OnPropertyChanged(nameof(StartPtX));
            }
        }

        public CameraPointPx? EndPtX
        {
            get => _endPtX;
            private set
            {
                if (Nullable.Equals(_endPtX, value))
                    return;

                _endPtX = value;
                OnPropertyChanged(nameof(IsValid));
                OnPropertyChanged(nameof(EndPtX));
            }
        }

        public CameraPointPx? StartPtXy
        {
            get => _startPtXy;
            private set
            {
                if (Nullable.Equals(_startPtXy, value))
                    return;

                _startPtXy = value;
                OnPropertyChanged(nameof(StartPtXy));
            }
        }

        public CameraPointPx? EndPtXy
        {
            get => _endPtXy;
            private set
            {
                if (Nullable.Equals(_endPtXy, value))
                    return;

                _endPtXy = value;
                OnPropertyChanged(nameof(IsValid));
                OnPropertyChanged(nameof(EndPtXy));
            }
        }

        #region IDetachableCoordinateSystemViewModel methods

        void IDetachableCoordinateSystemViewModel.SetPt0(CameraPointPx? pt0)
        {
            // A null point passes this check and goes on to SetPt0. Only a point from another
            // camera is rejected, and then Pt0 is re-notified with its unchanged value.
            if (pt0.HasValue && pt0.Value.CameraIndex != _cameraPairIndex)
            {
                OnPropertyChanged(nameof(Pt0));
                return;
            }
            SetPt0(pt0);
            // Runs after every accepted edit: each required point not yet adjusted is re-derived
            // from its current pixel point. A required point that was just edited is already
            // flagged and is skipped.
            TryMapNotAdjustedPoints();
        }

        void IDetachableCoordinateSystemViewModel.SetStartPtX(CameraPointPx? startPtX)
        {
            if (startPtX.HasValue && startPtX.Value.CameraIndex != _cameraPairIndex)
            {
                OnPropertyChanged(nameof(StartPtX));
                return;
            }
            SetStartPtX(startPtX);
            // Editing an optional point also re-derives any required point still holding its
            // loaded value, though the optional point itself sets no flag.
            TryMapNotAdjustedPoints();
        }

        void IDetachableCoordinateSystemViewModel.SetEndPtX(CameraPointPx? endPtX)
        {
            if (endPtX.HasValue && endPtX.Value.CameraIndex != _cameraPairIndex)
            {
                OnPropertyChanged(nameof(EndPtX));
                return;
            }
            SetEndPtX(endPtX);
            TryMapNotAdjustedPoints();
        }

        void IDetachableCoordinateSystemViewModel.SetStartPtXy(CameraPointPx? startPtXy)
        {
            if (startPtXy.HasValue && startPtXy.Value.CameraIndex != _cameraPairIndex)
            {
                OnPropertyChanged(nameof(StartPtXy));
                return;
            }
            SetStartPtXy(startPtXy);
            TryMapNotAdjustedPoints();
        }

        void IDetachableCoordinateSystemViewModel.SetEndPtXy(CameraPointPx? endPtXy)
        {
            if (endPtXy.HasValue && endPtXy.Value.CameraIndex != _cameraPairIndex)
            {
                OnPropertyChanged(nameof(EndPtXy));
                return;
            }

            SetEndPtXy(endPtXy);
            TryMapNotAdjustedPoints();
        }

        #endregion IDetachableCoordinateSystemViewModel methods

        /// <summary>
        /// World points are stored exactly as in the DTO. Required ones are projected
        /// unconditionally and optional ones only when present, so a missing start point leaves
        /// both its world and pixel value null.
        /// </summary>
        public void SetFromDto(DetachableCoordinateSystemDto dto)
        {
            if (dto == null)
                throw new ArgumentNullException(nameof(dto));

            _worldPt0 = dto.Pt0;
            Pt0 = _coordinatesMapper.WorldToCameraImage(dto.Pt0, _cameraPairIndex);

            _worldStartPtX = dto.StartPtX;
            StartPtX = dto.StartPtX == null ? null : _coordinatesMapper.WorldToCameraImage(dto.StartPtX.Value, _cameraPairIndex);

            _worldEndPtX = dto.EndPtX;
            EndPtX = _coordinatesMapper.WorldToCameraImage(dto.EndPtX, _cameraPairIndex);

            _worldStartPtXy = dto.StartPtXy;
            StartPtXy = dto.StartPtXy == null ? null : _coordinatesMapper.WorldToCameraImage(dto.StartPtXy.Value, _cameraPairIndex);

            _worldEndPtXy = dto.EndPtXy;
            EndPtXy = _coordinatesMapper.WorldToCameraImage(dto.EndPtXy, _cameraPairIndex);

            // Clearing the flags makes the next accepted edit re-derive all three required points
            // through TryMapNotAdjustedPoints.
            _pt0Adjusted = _endPtXAdjusted = _endPtXyAdjusted = false;
        }

        public DetachableCoordinateSystemDto? TryCreateDto()
        {
            if (!_worldPt0.HasValue || !_worldEndPtX.HasValue || !_worldEndPtXy.HasValue) // origin point, X-axis and XY-plane are required
                return null;

            if (StartPtX != null && !_worldStartPtX.HasValue) // creation/editing of the optional StartPtX not yet finished
                return null;

            if (StartPtXy != null && !_worldStartPtXy.HasValue) // creation/editing of the optional StartPtXy not yet finished
                return null;

            // Optional world points are copied even when null, so a start point that was never
            // placed is written out as null.
            return new DetachableCoordinateSystemDto
            {
                Pt0 = _worldPt0.Value,
                StartPtX = _worldStartPtX,
                EndPtX = _worldEndPtX.Value,
                StartPtXy = _worldStartPtXy,
                EndPtXy = _worldEndPtXy.Value
            };
        }

        private void SetPt0(CameraPointPx? pt0)
        {
            _worldPt0 = ComputedProbeViewModel.GetCachedPoint(_coordinatesMapper, ref pt0, false);
            Pt0 = pt0;
            _pt0Adjusted = true;
        }
        private void SetStartPtX(CameraPointPx? startPtX)
        {
            // No adjusted flag here, so an optional point is derived only when it is edited
            // directly. GetCachedPoint may replace the pixel point through ref, and StartPtX
            // stores the value it leaves.
            _worldStartPtX = ComputedProbeViewModel.GetCachedPoint(_coordinatesMapper, ref startPtX, false);
            StartPtX = startPtX;
        }

        private void SetEndPtX(CameraPointPx? endPtX)
        {
            _worldEndPtX = ComputedProbeViewModel.GetCachedPoint(_coordinatesMapper, ref endPtX, false);
            EndPtX = endPtX;
            _endPtXAdjusted = true;
        }

        private void SetStartPtXy(CameraPointPx? startPtXy)
        {
            _worldStartPtXy = ComputedProbeViewModel.GetCachedPoint(_coordinatesMapper, ref startPtXy, false);
            StartPtXy = startPtXy;
        }

        private void SetEndPtXy(CameraPointPx? endPtXy)
        {
            _worldEndPtXy = ComputedProbeViewModel.GetCachedPoint(_coordinatesMapper, ref endPtXy, false);
            EndPtXy = endPtXy;
            _endPtXyAdjusted = true;
        }

        /// <summary>
        /// Example: after SetFromDto all three flags are false. If the first edit moves EndPtX,
        /// SetEndPtX flags it, then this method re-derives Pt0 and EndPtXy from their projected
        /// pixel points and flags them. From then on no loaded world value remains, and later edits
        /// re-derive nothing else.
        /// </summary>
        private void TryMapNotAdjustedPoints()
        {
            if (!_pt0Adjusted)
                SetPt0(Pt0);
            if (!_endPtXAdjusted)
                SetEndPtX(EndPtX);
            if (!_endPtXyAdjusted)
                SetEndPtXy(EndPtXy);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Every call here passes the name explicitly; ?.Invoke makes a call with no subscribers do
        /// nothing.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
        }
    }
}
