/*
 * Wraps a joined stereo mapper as a display coordinate mapper that also manages per-pair
 * correspondence search. The constructor creates one point finder per stereo pair, then builds the
 * primary camera mapper from those finders. Mapping calls go to that mapper, while options and
 * stereo estimates are read from and written to the finders in array order. This order lets
 * estimates returned by one get call be passed back to the setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Common.Services
{
	public class DisplayCoordinatesMapperWithOptions3D : IDisplayCoordinatesMapperWithOptions3DInternal
    {
	    public JoinedStereoMapper JoinedMapper { get; }
        private readonly DisplayCoordinateMapper3D _mapper;
        private readonly StereoPairPointFinder[] _finders;
        public DisplayCoordinatesMapperWithOptions3D(
            JoinedStereoMapper joinedMapper,
            IStereoCameraAccessor stereoCameraAccessor,
            CorrespondenceFinderOptions correspondenceFinderOptions)
        {
            JoinedMapper = joinedMapper;
			// The finders are created first because the primary camera mapper is built from them.
			_finders = StereoPairPointFinder.CreateAll(joinedMapper, stereoCameraAccessor, correspondenceFinderOptions) ;
			_mapper = joinedMapper.CreatePrimaryCameraMapper(_finders);
        }

        /// <summary>
        /// Exposes the finder array read-only for iteration, in the same order as the pairs it was
        /// built from.
        /// </summary>
        private IEnumerable<StereoPairPointFinder> Finders => _finders;

        public double GetAveragePixelSize(int cameraIndex)
        {
            return _mapper.GetAveragePixelSize(cameraIndex);
        }

        public (Point3D wPt, bool is3D)? SingleImageToWorld(CameraPointPx cameraPointPx)
        {
            return _mapper.SingleImageToWorld(cameraPointPx);
        }

        public void AdjustWorldPoint(ref Point3D pt, CameraPointPx pt1Px)
        {
	        _mapper.AdjustWorldPoint(ref pt, pt1Px);
        }

        public CameraPointPx? WorldToSingleImage(Point3D worldPhysicalPoint)
        {
            return _mapper.WorldToSingleImage(worldPhysicalPoint);
        }

        public CameraPointPx? WorldToCameraImage(Point3D worldPhysicalPoint, int cameraIndex)
        {
            return _mapper.WorldToCameraImage(worldPhysicalPoint, cameraIndex);
        }

        public bool Is3D => _mapper.Is3D;
        public string UnitName => _mapper.UnitName;
        public int CameraCount => _mapper.CameraCount;
        public bool MapToFirstPairedCamera { get => _mapper.MapToFirstPairedCamera; set => _mapper.MapToFirstPairedCamera = value; }
        public bool HasCorrelationOptions => _mapper.HasCorrelationOptions;
        public bool PrioritizeMappingToFirstCameraOrPair
        {
	        get => _mapper.PrioritizeMappingToFirstCameraOrPair;
	        set => _mapper.PrioritizeMappingToFirstCameraOrPair = value;
        }

        public void UpdateOptions(CorrespondenceFinderOptionsDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            // The DTO is converted once, and the same options object is assigned to every finder.
            var options = OptionsAssembler.CorrespondenceFinderOptionsDtoToDomain(dto);
            foreach (var item in Finders)
            {
                item.Options = options;
            }
        }

        public IReadOnlyList<IStereoEstimates> GetStereoEstimates()
        {
            // Returns one StereoEstimates wrapper per finder, holding that finder's estimates.
            var result = Finders
                .Select(item => new StereoEstimates(item.EstimateProvider.GetAll()))
                .ToArray();
            return result;
        }

        public List<IStereoEstimate>[] GetStereoEstimatesInternal()
        {
            // Like GetStereoEstimates, but returns each finder's raw estimate list without a
            // wrapper.
            var result = Finders
                .Select(item => item.EstimateProvider.GetAll())
                .ToArray();
            return result;
        }

        public void SetStereoEstimates(IReadOnlyList<IReadOnlyList<IStereoEstimate>> stereoEstimates)
        {
            // One estimate list is required per finder; a different count throws before any finder
            // is changed.
            if(_finders.Length != stereoEstimates.Count)
            {
                throw new ArgumentException($"The input number of stereo pairs must match.");
            }

            var i = 0;
            // The i-th list goes to the i-th finder, so input must follow the order used by
            // GetStereoEstimates.
            foreach (var item in Finders)
            {
                item.EstimateProvider.SetFrom(stereoEstimates[i]);
                i++;
            }
        }
	}
}
