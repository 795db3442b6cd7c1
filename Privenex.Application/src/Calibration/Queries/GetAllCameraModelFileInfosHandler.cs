/*
 * Builds a name-sorted list of file descriptions for every camera model in the repository, loading
 * the models in parallel on a background thread. Each model that loads yields a
 * CameraModelFileInfoDto with its file path, last write time, intrinsics, distortion coefficients
 * and the three values from CalculateFoVDegrees. Each one that throws yields an ErrorFileInfoDto
 * carrying the error text instead, so every name returned by FindAll appears in the result.
 */
using MediatR;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;

namespace Privenex.Application.Calibration.Queries
{
    using Privenex.Application.Requests.Calibration.Dtos;
    using Privenex.Application.Requests.Common.Dtos;
    using System;
    using Utility.QueueableRequest;

    public class GetAllCameraModelFileInfosHandler : IQueueableRequestHandler<GetAllCameraModelFileInfos, List<FileInfoDto>>
    {
        private readonly IRepository<CameraModelEntity> _repository;

        public GetAllCameraModelFileInfosHandler(IRepository<CameraModelEntity> repository)
        {
            _repository = repository;
        }

        public async Task<List<FileInfoDto>> Handle(GetAllCameraModelFileInfos request, CancellationToken cancellationToken)
        {
            // The token is handed to Task.Run, so it only stops the work if cancelled before the
            // task starts; the parallel loop itself does not observe it.
            var dtos = await Task.Run(CreateCameraModelInfos, cancellationToken).ConfigureAwait(false);
            // Parallel insertion leaves the list in arbitrary order, so sorting by Name makes the
            // result deterministic.
            return dtos.OrderBy(cal=> cal.Name).ToList();
        }

        private List<FileInfoDto> CreateCameraModelInfos()
        {
            var fileInfos = new List<FileInfoDto>();
            System.Threading.Tasks.Parallel.ForEach(_repository.FindAll(), name =>
            {
                try
                {
                    var model = _repository.Load(name);
                    var filePath = _repository.GetEntityFilePath(name);
                    var lastWriteTime = _repository.GetEntityLastWriteTime(name);
                    var (dofMin, dofMax, dofCenter) = model.CameraModel.Matrix.CalculateFoVDegrees();
                    // The int cast on Fx truncates toward zero, so for example 1234.9 becomes
                    // 1234.
                    var info = new CameraModelFileInfoDto(
                        lastWriteTime,
                        name,
                        filePath,
                        model.CameraModel.Info.Camera.CameraModelName,
                        model.CameraModel.CameraId,
                        model.CameraModel.FullImageSizePx,
                        (int)model.CameraModel.Matrix.Fx,
                        model.CameraModel.Info.ReprojectionErrorPx,
                        model.CameraModel.Matrix.PrincipalPointPx,
                        model.CameraModel.Distortions.K1,
                        model.CameraModel.Distortions.K2,
                        model.CameraModel.Distortions.K3,
                        model.CameraModel.Distortions.P1,
                        model.CameraModel.Distortions.P2,
                        dofMin,
                        dofMax,
                        dofCenter);
                    // List<T> is not thread-safe, so every Add from the parallel loop, success or
                    // error, goes through the same lock.
                    lock(fileInfos)
                        fileInfos.Add(info);
                }
                catch (Exception ex)
                {
                    // The inner exception's message is preferred, so a wrapped load error reports
                    // its underlying cause; the error entry gets an empty string as its second
                    // value.
                    var message = ex.InnerException?.Message ?? ex.Message;
                    var info = new ErrorFileInfoDto(name ,"", message);
                    lock(fileInfos)
                        fileInfos.Add(info);
                }
            });
            return fileInfos;
        }
    }
}
