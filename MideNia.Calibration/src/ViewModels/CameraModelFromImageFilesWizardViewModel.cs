/*
 * Wizard view model for building a camera model from image files: one step shown by
 * CameraModelFromImageFilesStep and titled with Strings.CalibrationImagesSelection, with finishing
 * and saving inherited from CameraModelOfflineWizardViewModel. The empty shared-data subclass
 * gives this wizard a shared-data type of its own.
 */
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Calibration.Views.Steps;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using MediatR;
using Prism.Mvvm;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels
{
	// mainly to support back navigation and buttons for generic wizard
	public class SharedCameraModelFromImageFilesWizardData : SharedCameraModelOfflineWizardData
	{
	}

	public class CameraModelFromImageFilesWizardViewModel : CameraModelOfflineWizardViewModel<CameraModelFromImageFilesStep, SharedCameraModelFromImageFilesWizardData>, ICameraModelFromImageFilesWizardViewModel
	{
		/// <summary>
		/// Adds nothing beyond choosing the step title; the base class builds the single step from
		/// the view type.
		/// </summary>
		public CameraModelFromImageFilesWizardViewModel(IMediator mediator, IDialogService dialogService, IApiCommandAvailabilityService apiCommandAvailabilityService,
			StepperWizardSharedDataLocator dataLocator)
			: base(mediator, dialogService, apiCommandAvailabilityService, Strings.CalibrationImagesSelection, dataLocator)
		{
		}
	}
}
