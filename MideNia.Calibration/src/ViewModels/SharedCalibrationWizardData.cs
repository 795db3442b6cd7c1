/*
 * Holds the state shared by the 2D calibration wizard and its steps: navigation parameters,
 * suppression flags, an async lock and references to the four step view models. The calibration
 * method step and the camera model step register themselves here from their constructors.
 * Properties derived from the navigation parameters parse them on each read and throw
 * ArgumentNullException while they are unset.
 */
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;
using Nito.AsyncEx;
using Prism.Regions;
using System;

namespace MideNia.Calibration.ViewModels
{
	public class SharedCalibrationWizardData : ISharedCalibration2dWizardData
	{
		#region Instance Properties

		public NavigationParameters? NavigationParameters { get; set; }

		public bool IsSynchronizationWarningSuppressed { get; set; }

		public bool IsCancelWizardDialogSuppressed { get; set; }

		public string? OriginalCalibrationId
		{
			get
			{
				if (NavigationParameters is null)
				{
					throw new ArgumentNullException("CalibrationWizardNavigationParameter are expected to be defined.");
				}

				return NavigationPropertyNames.GetCalibrationWizardParameters(NavigationParameters).CalibrationId;
			}
		}

		/// <summary>
		/// Exposes the navigation parameters' IsStandardCalibration flag under a different name.
		/// </summary>
		public bool IsFullGridCalibration
		{
			get
			{
				if (NavigationParameters is null)
				{
					throw new ArgumentNullException("CalibrationWizardNavigationParameter are expected to be defined.");
				}

				return NavigationPropertyNames.GetCalibrationWizardParameters(NavigationParameters).IsStandardCalibration;
			}
		}

		/// <summary>
		/// Throws like OriginalCalibrationId while NavigationParameters is null.
		/// </summary>
		public bool IsModificationOfExisting => OriginalCalibrationId != null;

		#endregion Instance Properties

		#region ISharedWizardData Members

		public AsyncLock NavigationSequenceAsyncLock { get; } = new AsyncLock();

		/// <summary>
		/// Each step resets its own state, and steps that were never registered are skipped through
		/// the null-conditional calls.
		/// </summary>
		public void CleanupSteps()
		{
			ConfigurationStep?.Cleanup();
			CameraModelDefinitionStep?.Cleanup();
			CalibrationMethodStep?.Cleanup();
			DefinitionStep?.Cleanup();
		}

		#endregion ISharedWizardData Members

		#region ISharedCalibrationWizardData Members

		public ICalib2dConfigurationStepVm? ConfigurationStep { get; set; }

		public ICalib2dCameraModelDefinitionStepVm? CameraModelDefinitionStep { get; set; }

		public ICalib2dCalibrationMethodStepVm? CalibrationMethodStep { get; set; }

		public ICalibDefinitionVm? DefinitionStep { get; set; }

		#endregion ISharedCalibrationWizardData Members
	}
}
