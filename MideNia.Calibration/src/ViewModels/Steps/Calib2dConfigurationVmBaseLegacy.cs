/*
 * Extends the calibration configuration step with 2D details: a calibration type choice, a camera
 * origins distance, and camera preview view models that derived steps add and remove. Activating
 * with initialize set first reads the full-grid flag from shared wizard data and limits the
 * offered calibration types to match. It then runs the modification hook when needed, and finally
 * loads defaults, which fill OriginsDistance. Each preview's Selected changes recompute
 * IsMultipleCameraSetup, while the preview monitor's order events replace the sorted list. On
 * commit, the selected previews in that sorted order become SelectedCameraInfo, and
 * GetCalibrationSettings adds OriginsDistance to the base settings.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Wizard;
using MideNia.Calibration.Resources;
using Dragablz;
using MediatR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps
{
	public abstract class Calib2dConfigurationVmBaseLegacy<T> : CalibConfigurationVmBaseLegacy<T>
		where T : class, ISharedCalibration2dWizardDataLegacy
	{
		public HorizontalPositionMonitor CameraPreviewMonitor { get; } = new HorizontalPositionMonitor();

		/// <summary>
		/// Both visibility flags are derived from this value, so the setter raises change
		/// notifications for them as well as for itself.
		/// </summary>
		public CalibrationTypeLegacy SelectedCalibrationType
		{
			get => _selectedCalibrationType;
			set
			{
				if (_selectedCalibrationType == value)
				{
					return;
				}

				_selectedCalibrationType = value;
				OnPropertyChanged(nameof(AreGridParametersVisible));
				OnPropertyChanged(nameof(IsOriginsDistanceVisible));
				OnPropertyChanged(nameof(SelectedCalibrationType));
			}
		}

		public IEnumerable<KeyValuePair<CalibrationTypeLegacy, string>> AvailableCalibrationTypes
		{
			get => _availableCalibrationTypes;
			private set
			{
				if (Equals(_availableCalibrationTypes, value))
				{
					return;
				}

				_availableCalibrationTypes = value;
				OnPropertyChanged(nameof(AvailableCalibrationTypes));
			}
		}

		public double OriginsDistance
		{
			get => _originsDistance;
			set
			{
				if (_originsDistance == value) return;
				_originsDistance = value;
				OnPropertyChanged(nameof(OriginsDistance));
			}
		}

		public IReadOnlyList<CameraInfoDto> SelectedCameraInfo
		{
			get => _selectedCameraInfo;
			private set
			{
				if (Equals(_selectedCameraInfo, value))
				{
					return;
				}

				_selectedCameraInfo = value;
				OnPropertyChanged(nameof(SelectedCameraInfo));
			}
		}

		protected Calib2dConfigurationVmBaseLegacy(IMediator mediator, StepperWizardSharedDataLocator dataLocator, IDialogService dialogService)
			: base(mediator, dataLocator, dialogService)
		{
			CameraPreviews = new ReadOnlyObservableCollection<CameraPreviewViewModel>(_cameraPreviews);
			CameraPreviewMonitor.OrderChanged += CameraPreviewMonitorOnOrderChanged;
		}

		private void CamPreviewOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName != nameof(CameraPreviewViewModel.Selected))
			{
				return;
			}

			// Recounted over all previews on every Selected change; for example, two selected
			// previews out of three make it true, which together with FullWithGrid shows the
			// origins distance.
			IsMultipleCameraSetup = _cameraPreviews.Count(o => o.Selected) > 1;
		}

		private void CameraPreviewMonitorOnOrderChanged(object sender, OrderChangedEventArgs e)
		{
			// Replaces the list with a new one in the monitor's new order; later AddCameraPreview
			// and RemoveCameraPreview calls edit that new list, so added previews go to its end.
			_sortedCameraPreviews = e.NewOrder.Cast<CameraPreviewViewModel>().ToList();
		}

		protected override GetAllCalibrationNamesBase CreateGetAvailableCalibrationNamesRequest()
		{
			return new GetAllCalibrationNames2D();
		}

		protected override GetCameraCalibrationFileInfoBase CreateGetCameraCalibrationInfoRequest(string calibrationId)
		{
			return new GetCameraCalibrationFileInfo2D(calibrationId, false, false);
		}

		/// <summary>
		/// Starts from the base settings, which throw when defaults are not loaded, and adds the
		/// camera origins distance the user entered.
		/// </summary>
		public override CalibrationSettingsDto GetCalibrationSettings()
		{
			var result = base.GetCalibrationSettings();
			result.CamerasDistance = OriginsDistance;
			return result;
		}

		public bool AreGridParametersVisible => SelectedCalibrationType == CalibrationTypeLegacy.FullWithGrid;

		/// <summary>
		/// True only for the FullWithGrid type with more than one selected preview.
		/// </summary>
		public bool IsOriginsDistanceVisible => AreGridParametersVisible && IsMultipleCameraSetup;

		public bool IsMultipleCameraSetup
		{
			get => _isMultipleCameraSetup;
			set
			{
				if (_isMultipleCameraSetup == value) return;
				_isMultipleCameraSetup = value;
				OnPropertyChanged(nameof(IsOriginsDistanceVisible));
				OnPropertyChanged(nameof(IsMultipleCameraSetup));
			}
		}

		public ReadOnlyObservableCollection<CameraPreviewViewModel> CameraPreviews { get; }

		protected IReadOnlyList<CameraPreviewViewModel> SortedCameraPreviews => _sortedCameraPreviews;

		public bool IsFullGridCalibration
		{
			get => _isFullGridCalibration;
			protected set
			{
				if (_isFullGridCalibration == value) return;
				_isFullGridCalibration = value;
				OnPropertyChanged(nameof(IsFullGridCalibration));
			}
		}

		/// <summary>
		/// Subscribes to the preview's changes and appends it to both the displayed and the sorted
		/// list; null throws.
		/// </summary>
		protected void AddCameraPreview(CameraPreviewViewModel camPreview)
		{
			if (camPreview == null)
			{
				throw new ArgumentNullException(nameof(camPreview));
			}

			camPreview.PropertyChanged += CamPreviewOnPropertyChanged;
			_cameraPreviews.Add(camPreview);
			_sortedCameraPreviews.Add(camPreview);
		}

		/// <summary>
		/// Throws for null or for a preview not in the list; otherwise detaches the handler,
		/// removes the preview from both lists, and only then raises CameraPreviewRemoved.
		/// </summary>
		protected void RemoveCameraPreview(CameraPreviewViewModel camPreview)
		{
			if (camPreview == null)
			{
				throw new ArgumentNullException(nameof(camPreview));
			}

			if (!_cameraPreviews.Contains(camPreview))
			{
				throw new ArgumentException("List of camera previews does not contains given preview.");
			}

			camPreview.PropertyChanged -= CamPreviewOnPropertyChanged;
			_cameraPreviews.Remove(camPreview);
			_sortedCameraPreviews.Remove(camPreview);
			CameraPreviewRemoved?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler CameraPreviewRemoved;

		protected override async Task OnActivateAsync(bool initialize)
		{
			if (initialize)
			{
				IsFullGridCalibration = SharedData.IsFullGridCalibration;
				AvailableCalibrationTypes = GetSupportedCalibrationTypes(IsFullGridCalibration);
				SelectedCalibrationType = IsFullGridCalibration ? CalibrationTypeLegacy.FullWithGrid : CalibrationTypeLegacy.ScaleAndOrientation;

				if (SharedData.IsModificationOfExisting)
				{
					await InitializeForModificationOfExisting().ConfigureAwait(true);
				}

				// Defaults are applied after the existing calibration is named, so that they are
				// read from its stored OriginsDistance and grid.
				await InitializeCalibrationDefaultsAsync().ConfigureAwait(true);
			}
		}

		/// <summary>
		/// Runs the base first because it assigns DefaultSettings, whose CamerasDistance then seeds
		/// OriginsDistance; for a modified calibration this is its stored distance when known.
		/// </summary>
		protected override async Task InitializeCalibrationDefaultsAsync()
		{
			await base.InitializeCalibrationDefaultsAsync().ConfigureAwait(true);
			if (DefaultSettings == null)
			{
				throw new InvalidOperationException("Logic error - DefaultSettings should have been assigned!");
			}

			OriginsDistance = DefaultSettings.CamerasDistance;
		}

		/// <summary>
		/// Hook for derived steps, awaited only on initial activation of a modification and before
		/// defaults are loaded; does nothing here.
		/// </summary>
		protected virtual Task InitializeForModificationOfExisting()
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Only a committing deactivation captures cameras: selected previews, in the monitor's
		/// order, are turned into DTOs in a new array.
		/// </summary>
		protected override Task OnDeactivateAsync(bool commit)
		{
			if (commit)
			{
				SelectedCameraInfo = _sortedCameraPreviews.Where(o => o.Selected).Select(o => o.GetCameraInfoDto()).ToArray();
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// A full-grid calibration offers only FullWithGrid; otherwise every other enum value is
		/// offered, each paired with its description for display. The result is lazy and builds new
		/// pairs on each enumeration.
		/// </summary>
		private static IEnumerable<KeyValuePair<CalibrationTypeLegacy, string>> GetSupportedCalibrationTypes(bool isFullGridCalibration)
		{
			return (isFullGridCalibration ? new[] {CalibrationTypeLegacy.FullWithGrid}
				: Enum.GetValues(typeof(CalibrationTypeLegacy)).Cast<CalibrationTypeLegacy>().Where(o => o != CalibrationTypeLegacy.FullWithGrid))
				.Select(t => new KeyValuePair<CalibrationTypeLegacy, string>(t, t.GetDescription()));
		}

		protected override string GetValidationErrors()
		{
			StringBuilder errors = new StringBuilder();

			// Base errors already end each line with a break, so Append keeps one error per line.
			var baseErrors = base.GetValidationErrors();
			if (!string.IsNullOrEmpty(baseErrors))
			{
				errors.Append(baseErrors);
			}

			// Reports an error when there are no previews or none of them is selected.
			if (CameraPreviews.Count == 0 || CameraPreviews.All(o => !o.Selected))
			{
				errors.AppendLine(Strings.NoCameraSelected);
			}

			return errors.ToString();
		}

		/// <summary>
		/// Resets values after the base cleanup and detaches the handler from each preview before
		/// the lists are cleared, so those previews no longer call back into this view model.
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();

			OriginsDistance = 0;
			IsMultipleCameraSetup = false;
			SelectedCameraInfo = null;

			foreach (var camPreview in CameraPreviews)
			{
				camPreview.PropertyChanged -= CamPreviewOnPropertyChanged;
			}

			_cameraPreviews.Clear();
			_sortedCameraPreviews.Clear();
		}


		private readonly ObservableCollection<CameraPreviewViewModel> _cameraPreviews = new ObservableCollection<CameraPreviewViewModel>();

		/// <summary>
		/// Not readonly, because the monitor's order events swap in a new list.
		/// </summary>
		private List<CameraPreviewViewModel> _sortedCameraPreviews = new List<CameraPreviewViewModel>();

		private IEnumerable<KeyValuePair<CalibrationTypeLegacy, string>> _availableCalibrationTypes = Array.Empty<KeyValuePair<CalibrationTypeLegacy, string>>();
		private CalibrationTypeLegacy _selectedCalibrationType;
		private double _originsDistance;
		private IReadOnlyList<CameraInfoDto> _selectedCameraInfo;
		private bool _isMultipleCameraSetup;
		private bool _isFullGridCalibration;
	}
}
