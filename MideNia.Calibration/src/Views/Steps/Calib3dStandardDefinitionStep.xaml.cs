/*
 * A 3D standard definition step view that adds nothing beyond passing its typed view model to the
 * CalibDefinitionStep base.
 */
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
    public partial class Calib3dStandardDefinitionStep : CalibDefinitionStep
    {
        public Calib3dStandardDefinitionStep(ICalib3dStandardDefinitionStepVm vm)
            : base(vm)
        {
            // NOTE: Nothing to do here.
        }
    }
}
