/*
 * Saves a set of computed 2D calibrations as one named Calibration2D, built from the mono
 * calibration inside each computed item. If a calibration with the same name is already stored,
 * the new one must cover the same cameras in the same order before it is saved.
 */
using GalriNor.Calibration.Mono2D;

using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Repositories;
using Privenex.Domain.Calibrations;
using Privenex.Application.Requests.Calibration.Commands;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    public class SaveComputedCalibrations2DHandler : IQueueableRequestHandler<SaveComputedCalibrations2D>
    {
        private readonly IRepository<Calibration2D> _calibrationRepository;

        public SaveComputedCalibrations2DHandler(IRepository<Calibration2D> calibrationRepository)
        {
            this._calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }

        public Task Handle(SaveComputedCalibrations2D request, CancellationToken cancellationToken)
        {
            // Cast throws InvalidCastException for any item that is not a ComputedCalibration2D.
            // ToArray forces the cast here, so in that case nothing is saved.
            var monoCalibrations = request.ComputedCalibrations.Cast<Services.ComputedCalibration2D>().Select(c => c.Calibration).ToArray();
            var calibrationTemp = new Domain.Calibrations.Calibration2D(request.Name, monoCalibrations);

            // A new name skips the camera check and is saved directly.
            if (_calibrationRepository.Contains(request.Name))
            {
                Domain.Calibrations.CalibrationInfoBase origInfo = _calibrationRepository.LoadAsReadOnly(request.Name).GetCalibrationInfo();
                Domain.Calibrations.CalibrationInfoBase tempInfo = calibrationTemp.GetCalibrationInfo();
                if (tempInfo.CameraIds.Count != origInfo.CameraIds.Count)
                    throw new ArgumentException($"Number of cameras differ; Got {tempInfo.CameraIds.Count}, expected {origInfo.CameraIds.Count}.", nameof(tempInfo.CameraIds));
                // Cameras are compared by position, so order matters: stored [A, B] against new
                // [B, A] fails at index 0 even though the sets are equal.
                for (int i = 0; i < origInfo.CameraIds.Count; i++)
                {
                    if (tempInfo.CameraIds[i] != origInfo.CameraIds[i])
                        throw new ArgumentException("Camera names differs; Got " + tempInfo.CameraIds[i] + ", expected " + origInfo.CameraIds[i] + ".", nameof(tempInfo.CameraIds));
                }
            }
            _calibrationRepository.Save(calibrationTemp);

            return Task.CompletedTask;
        }
    }
}
