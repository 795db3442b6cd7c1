/*
 * Lists the stored camera models, deletes the selected one after confirmation, and hands the three
 * kinds of creation to CameraModelWizardNavigator. The flow follows the calibration overview but
 * has no 2D or 3D mode: RefreshListAsync clears and refills CameraModelList, then restores the
 * selection by name or falls back to the first entry. Public entry points start async work without
 * awaiting it, and WithLogger reports any failure through the logger and the dialog service.
 * Deletion reloads the whole list afterwards, so the selection moves to the first remaining model.
 */
using JetBrains.Annotations;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using MideNia.Calibration.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Privenex.Application.Requests.Common.Dtos;
using System.Collections.ObjectModel;

namespace MideNia.Calibration.ViewModels
{
	public class CameraModelsOverviewVm : ICameraModelsOverviewVm, ICalibrationTabVm, INotifyPropertyChanged
	{
		private static readonly ILogger Log = LogManager.GetLogger(typeof(CameraModelsOverviewVm));

		private readonly IDialogService _dialogService;
		private readonly IMediator _mediator;

		public CameraModelsOverviewVm(IDialogService dialogService, IMediator mediator, CameraModelWizardNavigator wizardNavigator)
		{
			_dialogService = dialogService;
			_mediator = mediator;

			// Created once and only cleared and refilled, so views stay bound to the same
			// instance.
			CameraModelList = new ObservableCollection<FileInfoDto>();

			// Each command only starts navigation to a wizard variant; errors from the navigator
			// are reported by WithLogger.
			CreateCameraModelCommand = new DelegateCommand(() => wizardNavigator.NavigateToWizardAsync().WithLogger(Log, _dialogService));
			CreateCameraModelFromImageFilesCommand = new DelegateCommand(() => wizardNavigator.NavigateToFromImageFilesWizardAsync().WithLogger(Log, _dialogService));
			CreateCameraModelFromParametersCommand = new DelegateCommand(() => wizardNavigator.NavigateToFromParametersWizardAsync().WithLogger(Log, _dialogService));
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		public FileInfoDto? SelectedCameraModel { [NotifyPropertyChangedInvocator] get; set; }

		public ObservableCollection<FileInfoDto> CameraModelList { get; }

		public ICommand CreateCameraModelCommand { get; }
		public ICommand CreateCameraModelFromImageFilesCommand { get; }
		public ICommand CreateCameraModelFromParametersCommand { get; }

		public void DeleteSelectedItem()
		{
			DeleteCameraModelAsync().WithLogger(Log, _dialogService, Strings.DeleteCameraModelFailed);
		}

		private async Task DeleteCameraModelAsync()
		{
			// Reported through WithLogger with Strings.DeleteCameraModelFailed when nothing is
			// selected.
			if (SelectedCameraModel is null)
				throw new InvalidOperationException(@"Camera model must be selected.");

			// The model name follows a blank line after the question text.
			var question = Strings.DeleteCameraModelQuestion + "\n\n" + SelectedCameraModel.Name;
			var questionSettings = new QuestionDialogSettings();
			var result = await _dialogService.ShowQuestion(Strings.DeleteCalibration, question, questionSettings).ConfigureAwait(true);

			// A negative answer leaves the list and the selection unchanged.
			if (result.IsNegative())
				return;

			// The delete command is sent without a progress dialog, unlike the list reload that
			// follows.
			var command = new DeleteCameraModelFile(SelectedCameraModel.Name);
			await _mediator.Send(command).ConfigureAwait(true);

			// Reloads with no id, so the first remaining model is selected, or null if the list is
			// empty.
			await RefreshListAsync().ConfigureAwait(true);
		}

		public void RefreshList(string? selectedItemId = null)
		{
			RefreshListAsync(selectedItemId).WithLogger(Log, _dialogService, Common.Resources.Strings.GetAvailableCameraModelsFailed);
		}

		public async Task RefreshListAsync(string? selectedItemId = null)
		{
			// Cleared before the query, so a failed query leaves the list empty.
			CameraModelList.Clear();

			using (_dialogService.ShowProgressDialog(Common.Resources.Strings.LoadingCameraModels, true))
			{
				var query = new GetAllCameraModelFileInfos();
				var calibInfos = await _mediator.Send(query).ConfigureAwait(true);

				foreach (var calInfo in calibInfos)
					CameraModelList.Add(calInfo);
			}

			// Example: passing "M2" selects M2 when it is listed; null or an unknown name selects
			// the first entry; an empty list gives null. Duplicate names make SingleOrDefault
			// throw.
			SelectedCameraModel = CameraModelList.SingleOrDefault(cal => cal.Name == selectedItemId) ?? CameraModelList.FirstOrDefault();
		}
	}
}
