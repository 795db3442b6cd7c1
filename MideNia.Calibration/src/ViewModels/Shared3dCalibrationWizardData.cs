/*
 * Holds the state shared by the standard 3D calibration wizard and its steps: the navigation
 * parameters it was opened with, two suppression flags, one async lock and references to the four
 * step view models. The derived flags are re-read from the navigation parameters on every access,
 * so NavigationParameters must be set before any of them is used.
 */
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;
using Nito.AsyncEx;
using Prism.Regions;
using System;

namespace MideNia.Calibration.ViewModels
{
	public class Shared3dCalibrationWizardData : ISharedCalibration3dWizardData
	{
		#region ISharedWizardData Members

		public NavigationParameters? NavigationParameters { get; set; }

		public bool IsSynchronizationWarningSuppressed { get; set; }

		public bool IsCancelWizardDialogSuppressed { get; set; }

		public string? OriginalCalibrationId
		{
			get
			{
				// Throws rather than returning null, so IsModificationOfExisting also throws while
				// the parameters are unset.
				if (NavigationParameters is null)
				{
					throw new ArgumentNullException("Calibration3dWizardNavigationParameter are expected to be defined.");
				}

				return NavigationPropertyNames.GetCalibration3dWizardParameters(NavigationParameters).CalibrationId;
			}
		}

		/// <summary>
		/// A non-null original id means an existing calibration is being edited; null means a new
		/// one is being created.
		/// </summary>
		public bool IsModificationOfExisting => OriginalCalibrationId != null;

		public bool IsModificationOfCoordinateSystem
		{
			get
			{
				if (NavigationParameters is null)
				{
					throw new ArgumentNullException("Calibration3dWizardNavigationParameter are expected to be defined.");
				}

				return NavigationPropertyNames.GetCalibration3dWizardParameters(NavigationParameters).IsModificationOfCoordinateSystem;
			}
		}

		#endregion ISharedWizardData Members

		#region ISharedCalibrationWizardData Members

		/// <summary>
		/// Created once per shared data instance, so every step holding the same instance shares
		/// one lock.
		/// </summary>
		public AsyncLock NavigationSequenceAsyncLock { get; } = new AsyncLock();

		public void CleanupSteps()
		{
			// The null-conditional calls let cleanup run even when some steps were never created
			// or registered.
			ConfigurationStep?.Cleanup();
			DefinitionStep?.Cleanup();
			AdjustmentMethodStepVm?.Cleanup();
			AdjustmentStep?.Cleanup();
		}

		#endregion ISharedCalibrationWizardData Members

		#region ISharedCalibration3dWizardData Members

		public ICalib3dConfigurationStepVm? ConfigurationStep { get; set; }

		public ICalib3dStandardDefinitionStepVm? DefinitionStep { get; set; }

		public ICalib3dAdjustmentMethodStepVm? AdjustmentMethodStepVm { get; set; }

		public ICalib3dAdjustmentStepVm? AdjustmentStep { get; set; }

		#endregion ISharedCalibration3dWizardData Members
	}
}
