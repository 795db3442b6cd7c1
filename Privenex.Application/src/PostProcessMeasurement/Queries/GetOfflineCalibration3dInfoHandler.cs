/*
 * Builds a description of the 3D calibration stored with a recorded offline 3D method. After a
 * license check for the 3D feature, it loads the record named in the request from the method's 3D
 * record repository and takes the method's Calibration3D. It then hands the calibration info,
 * along with the camera model pair of each stereo calibration, to a CalibrationInfoAssembler built
 * over the available cameras. Unlike the other handlers here, it works on a stored record rather
 * than the open method, and it implements MediatR's IRequestHandler.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Calibrations;
using GalriNor.Calibration.Intrinsics;

using Privenex.Domain.Common;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Sentinel.Licensing;
using Privenex.Domain.Repositories;

using MediatR;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetOfflineCalibration3dInfoHandler : IRequestHandler<GetOfflineCalibration3dInfo, OfflineCalibration3dInfoDto>
   {
      private readonly IDomainApp _app;
      private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;
      private readonly ILicenseManager _licenseManager;

      public GetOfflineCalibration3dInfoHandler(IDomainApp app,
                                                IOfflineMethod3dRepository offlineMethod3dRepository,
                                                ILicenseManager licenseManager)
      {
         _app = app;
         _offlineMethod3dRepository = offlineMethod3dRepository;
         _licenseManager = licenseManager;
      }

      public Task<OfflineCalibration3dInfoDto> Handle(GetOfflineCalibration3dInfo request, CancellationToken cancellationToken)
      {
         // The license is checked before any file access, so an unlicensed call throws
         // NotSupportedException without loading anything.
         if (!_licenseManager.IsFeatureAvailable(Feature.Privenex3D))
            throw new NotSupportedException("3D license is required.");

         var recordRepository = _offlineMethod3dRepository.CreateRecord3dRepository(request.MethodName);
         var method = recordRepository.Load(request.RecordName);

         // The as cast yields null for a missing or non-3D calibration, and both cases throw
         // below.
         var calibration = method.MethodConfig.Calibration as Calibration3D;

         if (calibration is null)
            throw new NotSupportedException("Logic error: Calibration has not been loaded.");

         var calibrationInfo = (CalibrationInfo3D)calibration.GetCalibrationInfo();
         // Produces one tuple per stereo calibration, in StereoCalibrations order, holding the
         // models of its first and second camera.
         var cameraModels = calibration.StereoCalibrations.Select(item => (item.CameraModel0, item.CameraModel1)).ToArray();

         // The assembler is given the cameras currently available in IDomainApp alongside the
         // stored calibration data.
         var assembler = new CalibrationInfoAssembler(_app.AvailableCameras);
         var dto = assembler.Calibration3dInfoToDto(calibrationInfo, cameraModels);
         
         return Task.FromResult(dto);
      }
   }
}
