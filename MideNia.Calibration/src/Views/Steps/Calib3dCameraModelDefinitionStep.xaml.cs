/*
 * A 3D camera model definition step view that only passes its typed view model to the
 * CalibDefinitionStep base.
 */
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
    public partial class Calib3dCameraModelDefinitionStep : CalibDefinitionStep
    {
        public Calib3dCameraModelDefinitionStep(ICalib3dCameraModelDefinitionStepVm vm)
            : base(vm)
        {
            // NOTE: Nothing to do here.
        }
    }
}
