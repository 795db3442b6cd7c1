/*
 * Saves corrected 2D calibrations under the request's CalibrationId, building one Calibration2D
 * from the mono calibration inside each item. Unlike saving computed 2D calibrations, it makes no
 * check against a stored calibration with the same id.
 */
using MediatR;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Repositories;
using Privenex.Domain.Calibrations;
using Privenex.Application.Requests.Calibration.Commands;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    public class SaveCorrectedCalibrationHandler : IQueueableRequestHandler<SaveCorrectedCalibration>
    {
        private readonly IRepository<Calibration2D> _repository;

        public SaveCorrectedCalibrationHandler(IRepository<Calibration2D> repository)
        {
            this._repository = repository;
        }

        public Task Handle(SaveCorrectedCalibration request, CancellationToken cancellationToken)
        {
            // ToArray forces the cast, so an item that is not a ComputedCalibration2D throws
            // before anything is saved.
            var monoCalibrations = request.Calibrations.Cast<Calibration.Services.ComputedCalibration2D>().Select(c => c.Calibration).ToArray();
            var calibration = new Domain.Calibrations.Calibration2D(request.CalibrationId, monoCalibrations);
            _repository.Save(calibration);
            return Task.CompletedTask;
        }
    }
}
