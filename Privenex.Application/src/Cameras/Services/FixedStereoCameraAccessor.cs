/*
 * Exposes a fixed list of camera images through stereo pairs taken from a joined stereo mapper.
 * The base index mapper is built from the stereo pairs of that mapper, and the image list is
 * indexed by the camera indexes that the mapper hands out. Each area of interest comes from one
 * pair's calibration mapper: Roi0Px serves the primary camera and Roi1Px the secondary.
 * GetImagePair picks both images of a pair by camera index and returns them in a new list. Dispose
 * releases the list that the constructor retained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Privenex.Domain.Calibrations;

namespace Privenex.Application.Cameras.Services
{
    public sealed class FixedStereoCameraAccessor : StereoCameraIndexMapper, IStereoCameraAccessor
    {
        private readonly JoinedStereoMapper _joinedMapper;
        private readonly RetainableList<CameraImageB> _cameraImages;

        public FixedStereoCameraAccessor(JoinedStereoMapper joinedMapper, RetainableList<CameraImageB> cameraImages) 
            : base(Calibration3D.GetStereoPairs(joinedMapper))
        {
            // Camera indexes from the base mapper are used directly as positions in the image
            // list, so the count of images must equal the count of unique camera ids.
            if (UniqueCameraIds.Count != cameraImages.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(cameraImages));
            }

            _joinedMapper = joinedMapper;
            // The accessor keeps the list returned by Retain, and Dispose later disposes that
            // list.
            _cameraImages = cameraImages.Retain();
        }

        public List<Rectangle2I> GetImageAoIs(bool primaryNotSecondary)
        {
            // The result has one rectangle per pair mapper, in mapper order, and every rectangle
            // comes from the same side of its pair.
            return _joinedMapper.Mappers.Select(m => GetCameraAoi(m, primaryNotSecondary)).ToList();
        }

        public Rectangle2I GetImageAoI(int cameraIndex)
        {
            // A camera can belong to more than one pair, and only the first pair found supplies
            // its AoI. First throws if the camera is in no pair.
            var (pairIndex, isPrimary) = GetPairIndex(cameraIndex).First();
            return GetCameraAoi(pairIndex, isPrimary);
        }
        
        private Rectangle2I GetCameraAoi(int pairIndex, bool primaryNotSecondary)
        {
            return GetCameraAoi(_joinedMapper.Mappers[pairIndex], primaryNotSecondary);
        }

        private static Rectangle2I GetCameraAoi(StereoCalibrationMapper mapper, bool primaryNotSecondary)
        {
            var stereoMapper = mapper;
            return primaryNotSecondary ? stereoMapper.Roi0Px : stereoMapper.Roi1Px;
        }

        public RetainableList<CameraImageB> GetImagePair(int pairIndex)
        {
            // Primary and Secondary indexes
            int idx0 = GetCameraIndex(pairIndex, true);
            int idx1 = GetCameraIndex(pairIndex, false);

            // Create the pair-sized list
            var imgs = new RetainableList<CameraImageB>();
            // The primary image goes first and the secondary second, so callers can rely on
            // position 0 and position 1.
            imgs.Add(_cameraImages[idx0]);
            imgs.Add(_cameraImages[idx1]);

            return imgs.Retain();
        }
        
        public void Dispose()
        {
            _cameraImages.Dispose();
        }
    }
}
