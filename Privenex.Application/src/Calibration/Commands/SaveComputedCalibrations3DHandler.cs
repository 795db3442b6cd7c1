/*
 * Saves computed stereo calibrations as one named Calibration3D, but only when the license has the
 * 3D measurement feature. The license check runs first, so an unlicensed call throws
 * NotSupportedException before any item is cast or anything is written.
 */
using GalriNor.Calibration.Stereo3D;

using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Repositories;
using Privenex.Domain.Calibrations;
using Privenex.Application.Requests.Calibration.Commands;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    public class SaveComputedCalibrations3DHandler : IQueueableRequestHandler<SaveComputedCalibrations3D>
    {
        private readonly IRepository<Calibration3D> _calibrationRepository;
        private readonly ILicenseManager _licenseManager;

        public SaveComputedCalibrations3DHandler(IRepository<Calibration3D> calibrationRepository, ILicenseManager licenseManager)
        {
            this._calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
            this._licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        public Task Handle(SaveComputedCalibrations3D request, CancellationToken cancellationToken)
        {
            if (!this._licenseManager.IsFeatureAvailable(Feature.Measurement3D))
                throw new NotSupportedException("3D license is required.");

            // The cast throws if any item is not a StandardCalibration3D.
            var stereoCalibrations = request.ComputedCalibrations.Cast<Services.StandardCalibration3D>().Select(item => item.Calibration).ToArray();
            // Each StandardCalibration3D contributes its inner calibration, in request order.
            var calibrationTemp = new Domain.Calibrations.Calibration3D(request.Name, stereoCalibrations);

            // No camera comparison is made with a stored calibration of the same name; the
            // repository gets the new one as it is.
            _calibrationRepository.Save(calibrationTemp);
            return Task.CompletedTask;
        }
    }
}
