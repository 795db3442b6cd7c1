/*
 * Maintains the list of custom value scripts for the currently open method and lets the user add,
 * copy, edit, import, export, remove and activate them. OnActivateAsync obtains the scripting
 * service through the mediator, rebuilds the list, restores the previous selection, marks scripts
 * active from the method's computed value configs and subscribes to selection-change
 * notifications. Each command runs its async work through WithLogger and sends mediator requests
 * before updating Scripts or SelectedScript. Changing the selection first saves the previously
 * selected script, and adding or copying needs OnActivateAsync to have set the scripting service.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Scripts.Commands;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Application.Requests.Scripts.Services;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using Privenex.WpfUtils;
using Privenex.Application.Requests.Measurement.Notifications;

// ReSharper disable once CheckNamespace
namespace MideNia.Common.Scripts.ViewModels
{
	/// <summary>
	/// Property change notifications are raised by hand through OnPropertyChanged, with most
	/// setters returning early when the value is unchanged.
	/// </summary>
	public class CustomValuesEditorViewModel : ICustomValuesEditorViewModel
	{
		private const string ScriptFileExtension = "script";
		private static readonly ILogger Log = LogManager.GetLogger(typeof(CustomValuesEditorViewModel));

		private static readonly string ScriptFileFilters = $"{Strings.CustomValueScript}|*.{ScriptFileExtension}";

		private readonly IMediator _mediator;
		private readonly IDialogService _dialogService;

		/// <summary>
		/// Null until OnActivateAsync runs; AddCustomValue and CopyCustomValue throw while it is
		/// still null.
		/// </summary>
		private IScriptingService _scriptingService;
		private CustomValueScriptDocumentViewModel _selectedScript;
		/// <summary>
		/// Shared by import and export so both dialogs open in the last folder used; it starts as
		/// null.
		/// </summary>
		private string _lastExportImportDirectory;
		/// <summary>
		/// Written in OnDeactivateAsync and read in OnActivateAsync so the selection survives a
		/// deactivate and activate cycle.
		/// </summary>
		private string _lastSelectedScriptName;
		private bool _showAllScripts;
		private ObservableCollection<CustomValueScriptDocumentViewModel> _scripts;
		/// <summary>
		/// Wraps the save-then-switch task started by the SelectedScript setter so its progress and
		/// errors can be bound.
		/// </summary>
		private NotifyTask _selectedScriptNotifyTask;
		private bool _hasHiddenScripts;
		private NotifyTask _showAllScriptsNotifyTask;
		private bool isActivated;
		private string _methodId;
		private bool _is3D;

		public CustomValuesEditorViewModel(IMediator mediator, IDialogService dialogService)
		{
			_mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
			_dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

			// Commands that need a selection re-query CanExecute through ObservesProperty whenever
			// SelectedScript raises PropertyChanged.
			AddNewCustomValueCommand = new DelegateCommand(() => AddCustomValue().WithLogger(Log, _dialogService));

			CopySelectedCustomValueCommand = new DelegateCommand(() => CopyCustomValue().WithLogger(Log, _dialogService),
				() => SelectedScript != null).ObservesProperty(() => SelectedScript);

			EditCustomValueCommand = new DelegateCommand(() => EditCustomValue().WithLogger(Log, _dialogService),
				() => SelectedScript != null).ObservesProperty(() => SelectedScript);

			ImportCustomValueCommand = new DelegateCommand(() => ImportCustomValue().WithLogger(Log, _dialogService));

			ExportCustomValueCommand = new DelegateCommand(() => ExportSelectedCustomValue().WithLogger(Log, _dialogService),
				() => SelectedScript != null).ObservesProperty(() => SelectedScript);

			RemoveSelectedCustomValueCommand = new DelegateCommand(() => RemoveSelectedCustomValue().WithLogger(Log, _dialogService),
				() => SelectedScript != null).ObservesProperty(() => SelectedScript);

			ChangeActivityStateCommand = new DelegateCommand<CustomValueScriptDocumentViewModel>(o => ChangeActivityState(o).WithLogger(Log, _dialogService));
		}

		public ObservableCollection<CustomValueScriptDocumentViewModel> Scripts
		{
			get => _scripts;
			private set
			{
				if (Equals(_scripts, value))
					return;

				_scripts = value;
				OnPropertyChanged(nameof(Scripts));
			}
		}

		public CustomValueScriptDocumentViewModel SelectedScript
		{
			get => _selectedScript;
			set
			{
				// The field is not assigned here; ChangeSelectedScript saves the old script and
				// then sets the field. If nothing was selected, that task finishes synchronously
				// and the notification below already reports the new value. Otherwise it reports
				// the old one until the task raises it again.
				if (value != _selectedScript)
					SelectedScriptNotifyTask = NotifyTask.Create(ChangeSelectedScript(value));

				OnPropertyChanged(nameof(SelectedScript));
			}
		}

		public NotifyTask SelectedScriptNotifyTask
		{
			get => _selectedScriptNotifyTask;
			private set
			{
				if (Equals(_selectedScriptNotifyTask, value))
					return;

				_selectedScriptNotifyTask = value;
				OnPropertyChanged(nameof(SelectedScriptNotifyTask));
			}
		}

		public bool HasHiddenScripts
		{
			get => _hasHiddenScripts;
			private set
			{
				if (_hasHiddenScripts == value)
					return;

				_hasHiddenScripts = value;
				OnPropertyChanged(nameof(HasHiddenScripts));
			}
		}

		public bool ShowAllScripts
		{
			get => _showAllScripts;
			set
			{
				if (_showAllScripts == value)
					return;

				_showAllScripts = value;
				OnPropertyChanged(nameof(ShowAllScripts));

				// RefreshScriptList builds new document view models, so the method's configs are
				// fetched again and the active flags are reapplied to the new list.
				ShowAllScriptsNotifyTask = NotifyTask.Create(async () =>
				{
					await RefreshScriptList();
					ActivateScripts(await _mediator.Send(new GetComputedValuesConfigs(MethodId)));
				});
			}
		}

		public NotifyTask ShowAllScriptsNotifyTask
		{
			get => _showAllScriptsNotifyTask;
			private set
			{
				if (Equals(_showAllScriptsNotifyTask, value))
					return;

				_showAllScriptsNotifyTask = value;
				OnPropertyChanged(nameof(ShowAllScriptsNotifyTask));
			}
		}

		public ICommand AddNewCustomValueCommand { get; }

		public ICommand CopySelectedCustomValueCommand { get; }

		public ICommand EditCustomValueCommand { get; }

		public ICommand ImportCustomValueCommand { get; }

		public ICommand ExportCustomValueCommand { get; }

		public ICommand RemoveSelectedCustomValueCommand { get; }

		public DelegateCommand<CustomValueScriptDocumentViewModel> ChangeActivityStateCommand { get; }

		public bool IsActivated
		{
			get => isActivated;
			set
			{
				if (isActivated == value)
					return;

				isActivated = value;
				OnPropertyChanged(nameof(IsActivated));
			}
		}

		public string MethodId
		{
			get => _methodId;
			set
			{
				// Ordinal comparison; a new MethodId does not rebuild the list by itself.
				if (String.Equals(_methodId, value, StringComparison.Ordinal))
					return;

				_methodId = value;
				OnPropertyChanged(nameof(MethodId));
			}
		}

		public bool Is3D
		{
			get => _is3D;
			set
			{
				if (_is3D == value)
					return;

				_is3D = value;
				OnPropertyChanged(nameof(Is3D));
			}
		}

		public async Task OnActivateAsync()
		{
			// Must come before RefreshScriptList, which passes this service to every document view
			// model it creates.
			var scriptingService = await _mediator.Send(new GetScriptingService());
			_scriptingService = scriptingService;

			await RefreshScriptList();

			// The Any check guarantees a match for Single, which still throws if two scripts share
			// that exact name. With an empty list, FirstOrDefault leaves the selection null.
			SelectedScript = _lastSelectedScriptName != null && Scripts.Any(item => item.Name == _lastSelectedScriptName)
				? Scripts.Single(item => item.Name == _lastSelectedScriptName)
				: Scripts.FirstOrDefault();

			var customValueDtos = await _mediator.Send(new GetComputedValuesConfigs(MethodId));
			ActivateScripts(customValueDtos);

			EventNotifier.SubscribeUi<CustomValueSelectionChanged>(OnCustomValueSelectionChanged);
		}

		public Task OnDeactivateAsync()
		{
			// Setting the selection to null starts the save of the current script through the
			// setter; that save is not awaited here.
			_lastSelectedScriptName = SelectedScript?.Name;
			SelectedScript = null;
			Scripts.Clear();

			return Task.CompletedTask;
		}

		public async Task SaveChanges()
		{
			if (SelectedScript == null)
				return;

			await SaveChanges(SelectedScript);
		}


		/// <summary>
		/// Rebuilds Scripts from all stored scripts and classifies each one. A script with no
		/// associated method is global, so IsMethodSpecific is false. One bound to the current
		/// MethodId with the same Is3D value is method-specific, so it is true. Any other script
		/// keeps its initial IsMethodSpecific and sets HasHiddenScripts. For example, with MethodId
		/// "A" and Is3D false, a script bound to "A" as 3D is hidden.
		/// </summary>
		private async Task RefreshScriptList()
		{
			var scriptDtos = await _mediator.Send(new GetAllCustomValueScripts());
			var scryptDocumentVms = scriptDtos
				.Select(dto => new CustomValueScriptDocumentViewModel(dto, _scriptingService, _mediator, isReadOnly: false))
				.ToList();

			var hasHiddenScripts = false;
			foreach (var scryptDocumentVm in scryptDocumentVms)
			{
				if (scryptDocumentVm.AssociatedMethodId == null)
				{
					scryptDocumentVm.IsMethodSpecific = false;
				}
				else if (MethodId == scryptDocumentVm.AssociatedMethodId && Is3D == scryptDocumentVm.IsAssociatedMethod3D)
				{
					scryptDocumentVm.IsMethodSpecific = true;
				}
				else
				{
					hasHiddenScripts = true;
				}
			}

			// Set even when ShowAllScripts is true, so the UI can tell that hidden scripts exist.
			HasHiddenScripts = hasHiddenScripts;

			// Only scripts classified above have a non-null IsMethodSpecific, so this filter keeps
			// the global and matching method-specific ones.
			if (!ShowAllScripts)
				scryptDocumentVms = scryptDocumentVms.Where(item => item.IsMethodSpecific != null).ToList();

			Scripts = new ObservableCollection<CustomValueScriptDocumentViewModel>(scryptDocumentVms);
		}

		private async Task AddCustomValue()
		{
			if (_scriptingService == null)
				throw new NullReferenceException("ScriptingService should be initialized.");

			// The names of the current list are passed to the dialog along with the title.
			var existingNames = Scripts.Select(o => o.Name).ToList();
			var dialogVm = new GetCustomValueNameDialogViewModel(Strings.AddCustomValue, existingNames);
			var dialogResult = await _dialogService.ShowCustomDialog(dialogVm);

			if (dialogResult.IsNegative())
				return;

			// Method-specific scripts take the current MethodId and 3D flag; global scripts get
			// null and false.
			string associatedMethodId = dialogVm.IsMethodSpecific == true
				? MethodId
				: null;

			var isAssociatedMethod3D = dialogVm.IsMethodSpecific == true && Is3D;

			var dto = await _mediator.Send(new GetCustomValueScriptTemplate(dialogVm.CustomValueName, dialogVm.Unit,
				associatedMethodId, isAssociatedMethod3D));

			var scryptDocumentVm = new CustomValueScriptDocumentViewModel(dto, _scriptingService, _mediator, false)
			{
				IsMethodSpecific = dialogVm.IsMethodSpecific
			};

			// The new script is added and selected, which starts the save of the previously
			// selected one, and then saved itself.
			Scripts.Add(scryptDocumentVm);
			SelectedScript = scryptDocumentVm;

			await SaveChanges(scryptDocumentVm);
		}

		private async Task CopyCustomValue()
		{
			if (SelectedScript == null)
				return;

			if (_scriptingService == null)
				throw new NullReferenceException("ScriptingService should be initialized.");

			var existingNames = Scripts.Select(o => o.Name).ToList();
			// The copy name is always suffixed, even when the source name itself is free.
			var newName = GetCopyName(SelectedScript.Name, existingNames);
			var dialogVm = new GetCustomValueNameDialogViewModel(Strings.CopyCustomValue, existingNames)
			{
				CustomValueName = newName,
				Unit = SelectedScript.Unit,
				IsMethodSpecific = SelectedScript.IsMethodSpecific ?? true
			};

			var dialogResult = await _dialogService.ShowCustomDialog(dialogVm);

			if (dialogResult.IsNegative())
				return;

			var dto = SelectedScript.GetDto();
			dto.Name = dialogVm.CustomValueName;
			dto.Unit = dialogVm.Unit;
			// Name, unit and association come from the dialog before the new view model is built
			// from this dto.
			dto.AssociatedMethodId = dialogVm.IsMethodSpecific == true
				? MethodId
				: null;

			dto.IsAssociatedMethod3D = dialogVm.IsMethodSpecific == true && Is3D;

			var scryptDocumentVm = new CustomValueScriptDocumentViewModel(dto, _scriptingService, _mediator, false)
			{
				IsMethodSpecific = dialogVm.IsMethodSpecific
			};

			Scripts.Add(scryptDocumentVm);
			SelectedScript = scryptDocumentVm;

			await SaveChanges(scryptDocumentVm);
		}

		/// <summary>
		/// Appends "(n)" starting at 1 and increments until the name is unused, ignoring case. For
		/// example, "Flow" with "flow(1)" present gives "Flow(2)"; with no conflicts it gives
		/// "Flow(1)".
		/// </summary>
		private static string GetCopyName(string scriptName, IReadOnlyCollection<string> existingNames)
		{
			string GetName(int i) => $"{scriptName}({i})";

			var copyIndex = 1;
			var copyName = GetName(copyIndex);
			while (existingNames.Contains(copyName, StringComparer.OrdinalIgnoreCase))
				copyName = GetName(++copyIndex);

			return copyName;
		}

		private async Task EditCustomValue()
		{
			if (SelectedScript == null)
				return;

			// The selected script's own name is left out so keeping the current name is not a
			// conflict.
			var existingNames = Scripts.Where(o => o != SelectedScript).Select(o => o.Name).ToList();
			var dialogVm = new GetCustomValueNameDialogViewModel(Strings.EditCustomValue, existingNames)
			{
				CustomValueName = SelectedScript.Name,
				Unit = SelectedScript.Unit,
				IsMethodSpecific = SelectedScript.IsMethodSpecific
			};

			var dialogResult = await _dialogService.ShowCustomDialog(dialogVm);

			if (dialogResult.IsNegative())
				return;

			// Renaming runs first, so the unit and association commands below use the new name. If
			// the user declines the rename question, the old name stays and is used instead.
			if (SelectedScript.Name != dialogVm.CustomValueName)
				await RenameCustomValue(SelectedScript, dialogVm.CustomValueName);

			if (SelectedScript.Unit != dialogVm.Unit)
			{
				var command = new ChangeCustomValueUnit(SelectedScript.Name, dialogVm.Unit, MethodId);
				await _mediator.Send(command);

				SelectedScript.Unit = dialogVm.Unit;
			}

			// A null choice from the dialog leaves the association untouched.
			if (dialogVm.IsMethodSpecific.HasValue && SelectedScript.IsMethodSpecific != dialogVm.IsMethodSpecific)
			{
				SelectedScript.AssociatedMethodId = dialogVm.IsMethodSpecific == true
					? MethodId
					: null;

				SelectedScript.IsAssociatedMethod3D = dialogVm.IsMethodSpecific == true && Is3D;
				SelectedScript.IsMethodSpecific = dialogVm.IsMethodSpecific;

				var command = new ChangeCustomValueAssociatedMethod(SelectedScript.Name, SelectedScript.AssociatedMethodId, SelectedScript.IsAssociatedMethod3D);
				await _mediator.Send(command);

				// After the edit the script is classified true or false, and the flag is
				// recomputed from the remaining unclassified entries in the list.
				HasHiddenScripts = Scripts.Any(item => item.IsMethodSpecific == null);
			}
		}

		private async Task RenameCustomValue(CustomValueScriptDocumentViewModel scriptDocumentVm, string newName)
		{
			// A non-empty occurrence text means methods use this script, so the rename needs
			// confirmation.
			var conflictedMethods = await GetConflictedMethods(scriptDocumentVm.Name, _mediator);

			if (!string.IsNullOrEmpty(conflictedMethods))
			{
				var question = $"{Strings.RenameCustomValueQuestion}{Environment.NewLine}{conflictedMethods}";
				var dResult = await _dialogService.ShowQuestion(Strings.RenameCustomValue, question);

				if (dResult.IsNegative())
					return;
			}

			// The new name comes first and the current name second.
			var command = new RenameCustomValueScript(newName, scriptDocumentVm.Name, MethodId);
			await _mediator.Send(command);

			scriptDocumentVm.Name = newName;
		}

		private async Task ImportCustomValue()
		{
			var result = _dialogService.OpenFile(_lastExportImportDirectory, ScriptFileFilters);
			if (result.Canceled || string.IsNullOrWhiteSpace(result.FileFullName))
				return;

			// The script name is taken from the file name, e.g. "Flow.script" becomes "Flow", and
			// it is compared case-insensitively to warn before overwriting.
			var fileName = System.IO.Path.GetFileNameWithoutExtension(result.FileFullName);
			var isScriptExisted = Scripts.Any(item =>
				string.Compare(item.Name, fileName, StringComparison.OrdinalIgnoreCase) == 0);

			if (isScriptExisted)
			{
				var dialogResult = await _dialogService.ShowQuestion(Strings.Warning, Strings.ScriptAlreadyExistsQuestion);
				if (dialogResult.IsNegative())
					return;
			}

			// The folder is only remembered once the user has not cancelled the overwrite
			// question.
			_lastExportImportDirectory = result.FileInfo?.DirectoryName;

			var command = new ImportCustomValueScript(result.FileFullName);
			await _mediator.Send(command);

			await _dialogService.ShowInfo(Strings.Info, Strings.ScriptImported);
			await RefreshScriptList();
			// After the refresh, selection is found by name, ignoring case. When the script is
			// filtered out as hidden, nothing is selected.
			SelectedScript = Scripts.FirstOrDefault(item =>
				string.Compare(item.Name, fileName, StringComparison.OrdinalIgnoreCase) == 0);
		}

		private async Task ExportSelectedCustomValue()
		{
			if (SelectedScript == null)
				return;

			var result = _dialogService.SaveFile(_lastExportImportDirectory, SelectedScript.Name,
				ScriptFileExtension, ScriptFileFilters);

			if (result.Canceled || string.IsNullOrWhiteSpace(result.FileFullName))
				return;

			// Saving first means the export command works from the stored state of the script
			// being edited.
			await SaveChanges(SelectedScript);
			_lastExportImportDirectory = result.FileInfo?.DirectoryName;

			var command = new ExportCustomValueScript(SelectedScript.Name, result.FileFullName);
			await _mediator.Send(command);

			await _dialogService.ShowInfo(Strings.Info, Strings.ScriptExported);
		}

		private async Task RemoveSelectedCustomValue()
		{
			if (SelectedScript == null)
				return;

			// When methods use the script, the question is extended with the list of those
			// methods.
			var conflictedMethods = await GetConflictedMethods(SelectedScript.Name, _mediator);

			var question = Strings.RemoveCustomValueScriptQuestion;
			if (!string.IsNullOrEmpty(conflictedMethods))
				question += $" {Strings.RemoveCustomValueScriptMsg}{Environment.NewLine}{conflictedMethods}";

			var dialogResult = await _dialogService.ShowQuestion(Strings.RemoveCustomValueScript, question);

			if (dialogResult.IsNegative())
				return;

			var command = new RemoveCustomValueScript(SelectedScript.Name);
			await _mediator.Send(command);

			var scriptToRemove = SelectedScript;

			// An active script is also switched off in the method's value selection;
			// ChangeActivityState throws if no method is open.
			if (scriptToRemove.IsActive)
			{
				scriptToRemove.IsActive = false;
				await ChangeActivityState(scriptToRemove);
			}

			// Clearing the field directly keeps the setter below from saving the script that was
			// just removed, since ChangeSelectedScript only saves a non-null SelectedScript.
			_selectedScript = null;
			Scripts.Remove(scriptToRemove);
			SelectedScript = Scripts.FirstOrDefault();
		}

		private static async Task<string> GetConflictedMethods(string scriptName, IMediator mediator)
		{
			var query = new GetCustomValueOccurrences(scriptName);
			var occurrencesDto = await mediator.Send(query);
			// The occurrences result is turned into text; callers treat null or empty as no
			// methods using the script.
			return occurrencesDto.ToString();
		}

		/// <summary>
		/// The compilation status is cleared before every save made through this editor.
		/// </summary>
		private static async Task SaveChanges(CustomValueScriptDocumentViewModel scriptDocumentVm)
		{
			scriptDocumentVm.ClearCompilationStatus();
			await scriptDocumentVm.SaveChanges();
		}

		/// <summary>
		/// A config entry is matched to a script when its ProbeId equals the script name exactly.
		/// Only flags are set to true here; scripts without a match keep whatever state they have.
		/// </summary>
		private void ActivateScripts(IList<ValueConfigDto> valueConfigDtos)
		{
			if (valueConfigDtos == null)
				throw new ArgumentNullException(nameof(valueConfigDtos));

			var customValueDtos = valueConfigDtos.Where(o => o.IsCustomValue);
			foreach (var customValueDto in customValueDtos)
			{
				var scriptVm = Scripts.FirstOrDefault(o => o.Name == customValueDto.ProbeId);
				if (scriptVm != null)
					scriptVm.IsActive = true;
			}
		}

		private async Task ChangeActivityState(CustomValueScriptDocumentViewModel scriptDocument)
		{
			if (scriptDocument == null)
				throw new ArgumentNullException(nameof(scriptDocument));

			if (MethodId == null)
				throw new InvalidOperationException("Method must be open.");

			// The default averaging time comes from the global tracking settings and is converted
			// to decimal for the value config.
			var trackingSettings = await _mediator.Send(new GetGlobalTrackingSettings());
			var averagingDuration = (decimal)trackingSettings.DefaultAveragingSeconds;

			var valueConfigDto = scriptDocument.CreateValueConfigDto(averagingDuration);
			// The script's current IsActive decides whether the config is added to or removed from
			// the method's selection.
			var command = new UpdateComputedValueSelection(MethodId, valueConfigDto, scriptDocument.IsActive);

			await _mediator.Send(command);
		}

		/// <summary>
		/// Runs inside SelectedScriptNotifyTask, so a save failure leaves the old selection in
		/// place because the field is only assigned afterwards.
		/// </summary>
		private async Task ChangeSelectedScript(CustomValueScriptDocumentViewModel newValue)
		{
			if (SelectedScript != null)
				await SaveChanges(SelectedScript);

			_selectedScript = newValue;
			OnPropertyChanged(nameof(SelectedScript));
		}

		private void OnCustomValueSelectionChanged(CustomValueSelectionChanged ntx)
		{
			// Notifications for scripts not in the current list, such as hidden ones, are ignored.
			var scriptDocumentVm = Scripts.FirstOrDefault(o => o.Name == ntx.ScriptName);
			if (scriptDocumentVm == null)
				return;

			scriptDocumentVm.IsActive = ntx.IsActive;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Every setter passes an explicit nameof, so the CallerMemberName default is not relied
		/// on.
		/// </summary>
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
