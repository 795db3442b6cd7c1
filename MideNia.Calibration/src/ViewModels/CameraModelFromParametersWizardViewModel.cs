/*
 * Wizard view model for building a camera model from entered parameters: one step shown by
 * CameraModelFromParametersStep, titled with the common Strings.CameraModel, with saving inherited
 * from CameraModelOfflineWizardViewModel. The empty shared-data subclass gives this wizard a
 * shared-data type of its own.
 */
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Calibration.Views.Steps;
using MideNia.Common.Resources;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels
{
	// mainly to support back navigation and buttons for generic wizard
	public class SharedCameraModelFromParametersWizardData : SharedCameraModelOfflineWizardData
	{
	}

	public class CameraModelFromParametersWizardViewModel : CameraModelOfflineWizardViewModel<CameraModelFromParametersStep, SharedCameraModelFromParametersWizardData>,
		ICameraModelFromParametersWizardViewModel
	{
		public CameraModelFromParametersWizardViewModel(IMediator mediator, IDialogService dialogService, IApiCommandAvailabilityService apiCommandAvailabilityService,
			StepperWizardSharedDataLocator dataLocator)
			: base(mediator, dialogService, apiCommandAvailabilityService, Strings.CameraModel, dataLocator)
		{
		}
	}
}
