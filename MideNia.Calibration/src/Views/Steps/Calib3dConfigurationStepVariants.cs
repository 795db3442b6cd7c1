/*
 * Two view types that add only a constructor to Calib3dConfigurationStep. Each accepts just its
 * own view-model interface and hands it to the base.
 */
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
    public class Calib3dStandardConfigurationStep : Calib3dConfigurationStep
    {
        public Calib3dStandardConfigurationStep(ICalib3dStandardConfigurationStepVm vm) : base(vm)
        {
        }
    }

    public class Calib3dCompositeConfigurationStep : Calib3dConfigurationStep
    {
        public Calib3dCompositeConfigurationStep(ICalib3dCompositeConfigurationStepVm vm) : base(vm)
        {
        }
    }
}
