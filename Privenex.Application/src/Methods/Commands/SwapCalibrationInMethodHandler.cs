/*
 * Points a stored realtime method at a different named calibration, after checking that the
 * calibration exists and is compatible with the one the method already holds. The 3D flag picks
 * both the calibration repository and the method repository. The method is loaded, and its current
 * calibration is cast to the matching 2D or 3D type and compared with the newly loaded one. Only
 * when they are compatible is the calibration name replaced and the method saved back. A missing
 * calibration raises FileNotFoundException and an incompatible one raises InvalidDataException.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;

using MediatR;

namespace Privenex.Application.Methods.Commands
{
    public class SwapCalibrationInMethodHandler : IRequestHandler<Privenex.Application.Requests.Methods.Commands.SwapCalibrationInMethod>
    {
        public SwapCalibrationInMethodHandler(IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository, IRepository<Calibration2D> calibration2dRepository, IRepository<Calibration3D> calibration3dRepository)
        {
            _realtimeMethod2dRepository = realtimeMethod2dRepository;
            _realtimeMethod3dRepository = realtimeMethod3dRepository;
            _calibration2dRepository = calibration2dRepository;
            _calibration3dRepository = calibration3dRepository;
        }

        public Task Handle(Privenex.Application.Requests.Methods.Commands.SwapCalibrationInMethod request, CancellationToken cancellationToken)
        {
            // For the existence check, both calibration repositories are seen through
            // IMultipleEntitiesRepository. The typed fields are used further down to load the
            // calibration itself.
            IMultipleEntitiesRepository calibrationRepository = (request.Is3dMethod) ? _calibration3dRepository : _calibration2dRepository;
            
            if (!calibrationRepository.Contains(request.CalibrationName))
            {
                throw new FileNotFoundException($"No calibration named '{request.CalibrationName}' found.");
            }

            IRealtimeMethodRepository repository = (request.Is3dMethod) ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;

            // The method changed and saved is the one loaded from the repository by name, not a
            // method open in the application.
            var method = repository.Load(request.MethodName);

            if (method.MethodConfig.Calibration == null)
            {   // Should not happen
                throw new ArgumentNullException(nameof(Calibration));
            }
            
            bool areCalibrationCompatible;

            if (request.Is3dMethod)
            {
                // The cast relies on a 3D method holding a Calibration3D; the 2D branch relies on
                // the same for Calibration2D, and a mismatch throws InvalidCastException.
                Calibration3D methodCalibration = (Calibration3D)method.MethodConfig.Calibration;
                Calibration3D calibration = _calibration3dRepository.Load(request.CalibrationName);
                areCalibrationCompatible = methodCalibration.CheckCompatibilityWith(calibration);
            }
            else
            {
                Calibration2D methodCalibration = (Calibration2D)method.MethodConfig.Calibration;
                Calibration2D calibration = _calibration2dRepository.Load(request.CalibrationName);
                areCalibrationCompatible = methodCalibration.CheckCompatibilityWith(calibration);
            }
            

            if (!areCalibrationCompatible)
            {
                throw new InvalidDataException($"The selected calibration '{request.CalibrationName}' is not compatible with the existing one '{method.MethodConfig.CalibrationName}'.");
            }

            // Only the calibration name on the config is replaced before the save; the method's
            // Calibration object is not reassigned here.
            method.MethodConfig.CalibrationName = request.CalibrationName;
            repository.Save(method);

            Log.Info($"Calibration swapped in method '{request.MethodName}' to '{request.CalibrationName}'.");
            return Task.CompletedTask;
        }

        private static readonly Utils.Logger.ILogger Log = Utils.Logger.LogManager.GetLogger(typeof(SwapCalibrationInMethodHandler));
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IRepository<Calibration2D> _calibration2dRepository;
        private readonly IRepository<Calibration3D> _calibration3dRepository;
    }
}
