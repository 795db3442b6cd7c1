/*
 * Declares a batch measurement controller that is switched on by activation and off by
 * deactivation.
 */
namespace Privenex.Application.Measurement.Services
{
    public interface IBatchMeasurementController
    {
        void Activate();

        void Deactivate();
    }
}
