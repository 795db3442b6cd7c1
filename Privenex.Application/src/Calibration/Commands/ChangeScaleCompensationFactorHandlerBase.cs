using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using System;
using System.Threading.Tasks;

namespace Privenex.Application.Calibration.Commands
{
    /// <summary>
    /// Represents the ChangeScaleCompensationFactorHandlerBase abstract class.
    /// </summary>
    public abstract class ChangeScaleCompensationFactorHandlerBase<T> where T : class, ICalibration
    {
        #region Fields
        /// <summary>
        /// The same repository both loads and saves, so the change is written back to the entity it
        /// was read from.
        /// </summary>
        private readonly IRepository<T> _calibrationRepository;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeScaleCompensationFactorHandlerBase{T}"/> class.
        /// </summary>
        /// <param name="calibrationRepository">The <see cref="T"/> repository.</param>
        protected ChangeScaleCompensationFactorHandlerBase(IRepository<T> calibrationRepository)
        {
            // A missing repository fails at construction rather than on the first change.
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }
        #endregion

        #region Request handlers methods

        /// <summary>
        /// Handles the <see cref="ChangeScaleCompensationFactorBase"/> request.
        /// </summary>
        /// <param name="request">The <see cref="ChangeScaleCompensationFactorBase"/> request.</param>
        /// <returns>The task.</returns>
        protected Task Handle(ChangeScaleCompensationFactorBase request)
        {
            // The request is checked before anything is loaded or saved.
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Load, change and save must stay in this order: the factor is applied in memory and
            // only persists through the Save below.
            var calibration = _calibrationRepository.Load(request.CalibrationId);
            // The range of the factor is left to the calibration's own method; it is not checked
            // here.
            calibration.ChangeScaleCompensationFactor(request.ScaleCompensationFactor);
            // If the change throws, Save is never reached, so the stored file stays unchanged.
            _calibrationRepository.Save(calibration);
            // All work is synchronous; the returned task has already completed.
            return Task.CompletedTask;
        }
        #endregion
    }
}
