/*
 * A 2D camera model definition step view that only passes its typed view model to the
 * CalibDefinitionStep base.
 */
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
    public partial class Calib2dCameraModelDefinitionStep : CalibDefinitionStep
    {
        public Calib2dCameraModelDefinitionStep(ICalib2dCameraModelDefinitionStepVm vm)
            : base(vm)
        {
            // NOTE: Nothing to do here.
        }
    }
}
