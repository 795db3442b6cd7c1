/*
 * Backs the method-management page. It mirrors the selected method, record and results of
 * whichever overview tab is active. It exposes commands that export, import, rename, delete and
 * re-calibrate them through MediatR requests, user dialogs and Prism navigation. The tab view
 * models hold the actual selections, and their PropertyChanged events feed the private
 * SelectedMethod, SelectedRecord and SelectedResults properties, whose setters raise notifications
 * for each derived flag so bound views and observing commands re-evaluate. Each command handler
 * starts an async task through WithLogger, checks its selection, asks the user, sends one or more
 * requests and then refreshes the active tab's list. OnNavigatedTo reads the license features and
 * admin state, settles the 3D mode and picks the tab to show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Accounts.Queries;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Navigation;
using MideNia.MethodDefinition.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using Prism.Commands;
using Prism.Regions;
using Sentinel.Licensing;
using MediatR;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;
using CommonStrings = MideNia.Common.Resources.Strings;
using RequestStrings = Privenex.Application.Requests.Resources.Strings;

namespace MideNia.MethodDefinition.ViewModels;

/// <summary>
/// Implements INavigationAware so Prism calls OnNavigatedTo each time the page is shown;
/// IsNavigationTarget returning true makes Prism reuse this instance instead of creating another.
/// </summary>
public class MethodMainPageVm : IMethodMainPageVm, INavigationAware, INotifyPropertyChanged
{
   private static readonly ILogger Log = LogManager.GetLogger(typeof(MethodMainPageVm));

   private readonly IRegionManager _regionManager;
   private readonly IDialogService _dialogService;
   private readonly ILicenseManager _licenseManager;
   private readonly IMediator _mediator;

   /// <summary>
   /// Starts in 3D mode; OnNavigatedTo turns it off when the license lacks the 3D feature.
   /// </summary>
   private bool _isIn3dMode = true;
   private bool _is3dSupportedByLicense;
   private bool _isPostProcessSupportedByLicense;
   private bool _isAdminLoggedIn;
   private IMethodTabVm _selectedTabVm;
   private FileInfoDto? _selectedMethod;
   private FileInfoDto? _selectedRecord;
   private MethodResultsInfoDto? _selectedResults;
   /// <summary>
   /// Folder last used by the export, import or shortcut file dialogs, handed to the next dialog as
   /// its start folder; null until one of them completes, and null again if the chosen file carries
   /// no directory info.
   /// </summary>
   private string? _lastExportImportDirectory;

   public MethodMainPageVm(
      IRegionManager regionManager,
      IDialogService dialogService,
      ILicenseManager licenseManager,
      IMediator mediator,
      IRealtimeMethodsOverviewVm realtimeMethodsOverviewVm,
      IOfflineMethodsOverviewVm offlineMethodsOverviewVm)
   {
      _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
      _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
      _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
      _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

      RealtimeMethodsOverviewVm = realtimeMethodsOverviewVm ?? throw new ArgumentNullException(nameof(realtimeMethodsOverviewVm));
      OfflineMethodsOverviewVm = offlineMethodsOverviewVm ?? throw new ArgumentNullException(nameof(offlineMethodsOverviewVm));
      // The realtime tab is active at start, and its PropertyChanged is wired here because the
      // SelectedTabVm setter only moves the subscription from a tab that is already subscribed.
      _selectedTabVm = RealtimeMethodsOverviewVm;
      _selectedTabVm.PropertyChanged += SelectedOverviewVmOnPropertyChanged;

      // The list pattern [ _, .. ] matches a Records collection with at least one element;
      // ObservesProperty re-queries CanExecute whenever PropertyChanged is raised with the
      // observed property's name.
      AddRecordCommand = new DelegateCommand(OnAddRecord, () => SelectedMethod is OfflineMethodFileInfoDto { Records: [ _, .. ] })
        .ObservesProperty(() => SelectedMethod);
      // The async handler is started through WithLogger, which receives the logger, the dialog
      // service and the failure message for this action.
      ExportMethodCommand = new DelegateCommand(() => OnExportMethodAsync().WithLogger(Log, _dialogService, Strings.ExportMethodFailed), () => SelectedMethod != null)
        .ObservesProperty(() => SelectedMethod);
      ImportMethodCommand = new DelegateCommand(() => OnImportMethodAsync().WithLogger(Log, _dialogService, Strings.ImportMethodFailed));
      RenameMethodCommand = new DelegateCommand(OnRenameMethod, () => SelectedMethod != null)
        .ObservesProperty(() => SelectedMethod);
      CreateShortcutCommand = new DelegateCommand(OnCreateShortcut, () => SelectedMethod is RealtimeMethodFileInfoDto)
        .ObservesProperty(() => SelectedMethod);
      // Enabled when either the method or the record is a MethodFileInfoDto;
      // OnSwapCalibrationAsync checks them in the same order, method first.
      SwapCalibrationCommand = new DelegateCommand(OnSwapCalibration, () => SelectedMethod is MethodFileInfoDto || SelectedRecord is MethodFileInfoDto)
        .ObservesProperty(() => SelectedMethod)
        .ObservesProperty(() => SelectedRecord);
      RevertCalibrationCommand = new DelegateCommand(OnRevertCalibration, () => SelectedRecord is MethodRecordInfoDto { IsOfflineOnly: false })
        .ObservesProperty(() => SelectedRecord);
      RenameRecordCommand = new DelegateCommand(OnRenameRecord, () => SelectedRecord != null)
         .ObservesProperty(() => SelectedRecord);
      DeleteRecordsCommand = new DelegateCommand(OnDeleteRecords, () => SelectedMethod is OfflineMethodFileInfoDto { Records: [ _, .. ] })
        .ObservesProperty(() => SelectedMethod);
      DeleteRecordCommand = new DelegateCommand(OnDeleteRecord, () => SelectedRecord != null)
         .ObservesProperty(() => SelectedRecord);
      RenameResultsCommand = new DelegateCommand(OnRenameResults, () => SelectedResults != null)
        .ObservesProperty(() => SelectedResults);
      // Needs an offline method with no record selected and at least one MethodRecordInfoDto
      // record holding results; e.g. records with zero and three results enable it, two records
      // with zero results do not.
      DeleteMethodResultsCommand = new DelegateCommand(OnDeleteMethodResults, () => SelectedMethod is OfflineMethodFileInfoDto method && SelectedRecord == null && method.Records.OfType<MethodRecordInfoDto>().Any(item => item.Results.Any()))
        .ObservesProperty(() => SelectedMethod)
        .ObservesProperty(() => SelectedRecord);
      DeleteRecordResultsCommand = new DelegateCommand(OnDeleteRecordResults, () => SelectedRecord is MethodRecordInfoDto { Results: [ _, .. ] })
        .ObservesProperty(() => SelectedRecord);
      DeleteResultsCommand = new DelegateCommand(OnDeleteResults, () => SelectedResults != null)
        .ObservesProperty(() => SelectedResults);
      // Method deletion is admin-only; IsAdminLoggedIn is observed so the command updates when the
      // user check started in OnNavigatedTo completes.
      DeleteMethodCommand = new DelegateCommand(OnDeleteMethod, () => SelectedMethod != null && IsAdminLoggedIn)
        .ObservesProperty(() => SelectedMethod)
        .ObservesProperty(() => IsAdminLoggedIn);
      DeleteMethodsCommand = new DelegateCommand(OnDeleteMethods, () => SelectedMethod != null && IsAdminLoggedIn)
        .ObservesProperty(() => SelectedMethod)
        .ObservesProperty(() => IsAdminLoggedIn);
      // Runs whichever command SelectedItemDeleteCommand picks and is enabled only for admins when
      // that command can run; all selection properties are observed because any of them can change
      // which command is picked.
      DeleteSelectedCommand = new DelegateCommand(() => SelectedItemDeleteCommand?.Execute(null), () => IsAdminLoggedIn && (SelectedItemDeleteCommand?.CanExecute(null) ?? false))
        .ObservesProperty(() => IsAdminLoggedIn)
        .ObservesProperty(() => SelectedMethod)
        .ObservesProperty(() => SelectedRecord)
        .ObservesProperty(() => SelectedResults);
      // Switching tabs passes the current method's name to the new tab's list refresh; only admins
      // can switch.
      SwitchOverviewCommand = new DelegateCommand<IMethodTabVm>(vm => OnSwitchOverview(vm, SelectedMethod?.Name), _ => IsAdminLoggedIn)
        .ObservesProperty(() => IsAdminLoggedIn);
   }

   public IRealtimeMethodsOverviewVm RealtimeMethodsOverviewVm { get; }

   public IOfflineMethodsOverviewVm OfflineMethodsOverviewVm { get; }

   public IMethodTabVm SelectedTabVm
   {
      get => _selectedTabVm;
      private set
      {
         if (_selectedTabVm == value)
            return;

         // The old tab is unsubscribed before the swap, so its later selection changes no longer
         // overwrite this page's selection.
         _selectedTabVm.PropertyChanged -= SelectedOverviewVmOnPropertyChanged;
         _selectedTabVm = value;
         OnPropertyChanged(nameof(IsRealtimeSelected));
         OnPropertyChanged(nameof(IsRealtimeMethodSelected));
         OnPropertyChanged(nameof(IsRealtimeMethodOrOfflineRecordSelected));
         OnPropertyChanged(nameof(IsOfflineSelected));
         OnPropertyChanged(nameof(IsOfflineMethodSelected));
         OnPropertyChanged(nameof(IsOfflineMethodOrRecordSelected));
         OnPropertyChanged(nameof(IsOfflineMethodRecordOrResultsSelected));
         OnPropertyChanged(nameof(SelectedTabVm));

         // The new tab adopts the page's 3D mode before it is subscribed and its selection is
         // copied.
         _selectedTabVm.IsIn3dMode = IsIn3dMode;
         _selectedTabVm.PropertyChanged += SelectedOverviewVmOnPropertyChanged;
         
         // Copying goes through the private setters, which raise the derived flags and re-evaluate
         // observing commands.
         SelectedMethod = _selectedTabVm.SelectedMethod;
         // Record and results are taken only from the offline view model, so switching to the
         // realtime tab clears them.
         SelectedRecord = IsOfflineSelected ? OfflineMethodsOverviewVm.SelectedRecord : null;
         SelectedResults = IsOfflineSelected ? OfflineMethodsOverviewVm.SelectedResults : null;
      }
   }

   public ICommand AddRecordCommand { get; }

   public ICommand ExportMethodCommand { get; }

   public ICommand ImportMethodCommand { get; }
   
   public ICommand RenameMethodCommand { get; }

   public ICommand CreateShortcutCommand { get; }

   public ICommand SwapCalibrationCommand { get; }

   public ICommand RevertCalibrationCommand { get; }

   public ICommand RenameRecordCommand { get; }

   public ICommand DeleteRecordsCommand { get; }

   public ICommand DeleteRecordCommand { get; }

   public ICommand RenameResultsCommand { get; }

   public ICommand DeleteMethodResultsCommand { get; }

   public ICommand DeleteRecordResultsCommand { get; }

   public ICommand DeleteResultsCommand { get; }

   /// <summary>
   /// Picks the results-deletion action: a selected results entry first, then a record, otherwise
   /// the whole method's results; e.g. a record selected without results gives
   /// DeleteRecordResultsCommand.
   /// </summary>
   public ICommand SelectedItemDeleteResultsCommand
   {
      get
      {
         if (AreOfflineResultsSelected)
            return DeleteResultsCommand;

         return IsOfflineRecordSelected ? DeleteRecordResultsCommand : DeleteMethodResultsCommand;
      }
   }

   public ICommand DeleteMethodCommand { get; }

   public ICommand DeleteMethodsCommand { get; }

   public ICommand DeleteSelectedCommand { get; }

   public ICommand SwitchOverviewCommand { get; }

   public bool IsRealtimeSelected => SelectedTabVm == RealtimeMethodsOverviewVm;

   public bool IsOfflineSelected => SelectedTabVm == OfflineMethodsOverviewVm;

   /// <summary>
   /// Setting it pushes the mode to the active tab and reloads its list; OnNavigatedTo writes the
   /// field directly so this reload does not run there.
   /// </summary>
   public bool IsIn3dMode
   {
      get => _isIn3dMode;
      set
      {
         if (_isIn3dMode == value)
            return;

         _isIn3dMode = value;
         OnPropertyChanged(nameof(IsIn3dMode));

         SelectedTabVm.IsIn3dMode = value;
         SelectedTabVm.RefreshMethodList();
      }
   }

   public bool Is3dSupportedByLicense
   {
      get => _is3dSupportedByLicense;
      private set
      {
         if (_is3dSupportedByLicense == value)
            return;

         _is3dSupportedByLicense = value;
         OnPropertyChanged(nameof(Is3dSupportedByLicense));
      }
   }

   public bool IsPostProcessSupportedByLicense
   {
      get => _isPostProcessSupportedByLicense;
      private set
      {
         if (_isPostProcessSupportedByLicense == value)
            return;

         _isPostProcessSupportedByLicense = value;
         OnPropertyChanged(nameof(IsPostProcessSupportedByLicense));
      }
   }

   public bool IsAdminLoggedIn
   {
      get => _isAdminLoggedIn;
      private set
      {
         if (_isAdminLoggedIn == value)
            return;

         _isAdminLoggedIn = value;
         OnPropertyChanged(nameof(IsAdminLoggedIn));
      }
   }

   /// <summary>
   /// Mirror of the active tab's selected method, set from the tab's events and from SelectedTabVm;
   /// the setter ends with its own name so commands observing it re-query.
   /// </summary>
   private FileInfoDto? SelectedMethod
   {
      get => _selectedMethod;
      set
      {
         // Equals uses the DTO's own equality, so assigning an equal DTO raises nothing.
         if (Equals(_selectedMethod, value))
            return;

         _selectedMethod = value;
         OnPropertyChanged(nameof(IsMethodSelected));
         OnPropertyChanged(nameof(IsRealtimeMethodSelected));
         OnPropertyChanged(nameof(IsRealtimeMethodOrOfflineRecordSelected));
         OnPropertyChanged(nameof(IsOfflineMethodSelected));
         OnPropertyChanged(nameof(IsOfflineMethodOrRecordSelected));
         OnPropertyChanged(nameof(IsOfflineMethodRecordOrResultsSelected));
         OnPropertyChanged(nameof(SelectedItemDeleteCommand));
         OnPropertyChanged(nameof(SelectedMethod));
      }
   }

   /// <summary>
   /// Only the offline tab supplies a record; besides the flags shared with the method, it also
   /// changes IsOfflineRecordSelected and the results-deletion choice.
   /// </summary>
   private FileInfoDto? SelectedRecord
   {
      get => _selectedRecord;
      set
      {
         if (Equals(_selectedRecord, value))
            return;

         _selectedRecord = value;
         OnPropertyChanged(nameof(IsMethodSelected));
         OnPropertyChanged(nameof(IsRealtimeMethodSelected));
         OnPropertyChanged(nameof(IsRealtimeMethodOrOfflineRecordSelected));
         OnPropertyChanged(nameof(IsOfflineMethodSelected));
         OnPropertyChanged(nameof(IsOfflineMethodOrRecordSelected));
         OnPropertyChanged(nameof(IsOfflineMethodRecordOrResultsSelected));
         OnPropertyChanged(nameof(SelectedItemDeleteCommand));
         OnPropertyChanged(nameof(IsOfflineRecordSelected));
         OnPropertyChanged(nameof(SelectedItemDeleteResultsCommand));
         OnPropertyChanged(nameof(SelectedRecord));
      }
   }

   /// <summary>
   /// A selected results entry overrides the record in both delete choices, so every flag and
   /// command depending on that precedence is raised.
   /// </summary>
   private MethodResultsInfoDto? SelectedResults
   {
      get => _selectedResults;
      set
      {
         if (Equals(_selectedResults, value))
            return;

         _selectedResults = value;
         OnPropertyChanged(nameof(IsOfflineRecordSelected));
         OnPropertyChanged(nameof(SelectedItemDeleteResultsCommand));
         OnPropertyChanged(nameof(IsRealtimeMethodOrOfflineRecordSelected));
         OnPropertyChanged(nameof(IsOfflineMethodOrRecordSelected));
         OnPropertyChanged(nameof(IsOfflineMethodRecordOrResultsSelected));
         OnPropertyChanged(nameof(SelectedItemDeleteCommand));
         OnPropertyChanged(nameof(AreOfflineResultsSelected));
         OnPropertyChanged(nameof(SelectedResults));
      }
   }

   /// <summary>
   /// Picks the delete action by precedence: results, then record, then method, else null, which
   /// DeleteSelectedCommand treats as disabled. E.g. method, record and results set gives
   /// DeleteResultsCommand; method and record only gives DeleteRecordCommand.
   /// </summary>
   private ICommand? SelectedItemDeleteCommand
   {
      get
      {
         if (AreOfflineResultsSelected)
            return DeleteResultsCommand;

         if (IsOfflineRecordSelected)
            return DeleteRecordCommand;

         if (IsMethodSelected)
            return DeleteMethodCommand;

         return null;
      }
   }
   
   /// <summary>
   /// A method counts as selected only while no record is selected, so picking a record turns the
   /// method flags off.
   /// </summary>
   public bool IsMethodSelected => SelectedMethod != null && SelectedRecord == null;

   public bool IsRealtimeMethodSelected => IsRealtimeSelected && IsMethodSelected;

   /// <summary>
   /// &amp;&amp; binds tighter than ||, so this reads as (realtime tab and method selected) or a
   /// record without results.
   /// </summary>
   public bool IsRealtimeMethodOrOfflineRecordSelected => IsRealtimeSelected && IsMethodSelected || IsOfflineRecordSelected;

   public bool IsOfflineMethodSelected => IsOfflineSelected && IsMethodSelected;

   /// <summary>
   /// A record counts only while no results entry below it is selected.
   /// </summary>
   public bool IsOfflineRecordSelected => SelectedRecord != null && SelectedResults == null;

   public bool IsOfflineMethodOrRecordSelected => IsOfflineMethodSelected || IsOfflineRecordSelected;

   public bool AreOfflineResultsSelected => SelectedResults != null;

   public bool IsOfflineMethodRecordOrResultsSelected => IsOfflineMethodOrRecordSelected || AreOfflineResultsSelected;

   public event PropertyChangedEventHandler? PropertyChanged;

   /// <summary>
   /// Prism calls this as a void method, hence async void; the lock from the navigation context is
   /// awaited before any state changes and released by the using declaration when the method
   /// returns.
   /// </summary>
   public async void OnNavigatedTo(NavigationContext navigationContext)
   {
      using var result = await navigationContext.GetGlobalNavigationLock().LockAsync();

      // Started without awaiting; it sets IsAdminLoggedIn when the query finishes, and its
      // failures go to the logger.
      CheckCurrentUserAsync().WithLogger(Log);

      Is3dSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.ThreeDimensions);
      IsPostProcessSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.PostProcessMeasurements);

      // Besides the method id, only the 3D flag of the navigation parameters is used.
      var methodId = navigationContext.GetMethodId(out _, out _, out var is3dMode);

      // With a method id the requested mode is used, otherwise the current one, and either is
      // cleared without a 3D license; e.g. id given, is3dMode true, unlicensed gives false.
      _isIn3dMode = methodId != null
         ? is3dMode && Is3dSupportedByLicense
         : IsIn3dMode && Is3dSupportedByLicense;
      OnPropertyChanged(nameof(IsIn3dMode));

      // The offline tab is left when navigation targets a method or the admin flag is not set;
      // OnSwitchOverview then pushes the mode and refreshes with the id, otherwise the current tab
      // is updated in place.
      if (SelectedTabVm == OfflineMethodsOverviewVm && (methodId != null || !IsAdminLoggedIn))
      {
         OnSwitchOverview(RealtimeMethodsOverviewVm, methodId);
      }
      else
      {
         SelectedTabVm.IsIn3dMode = IsIn3dMode;

         SelectedTabVm.RefreshMethodList(methodId);
      }
   }

   public bool IsNavigationTarget(NavigationContext navigationContext) => true;

   public void OnNavigatedFrom(NavigationContext navigationContext)
   {
      // Nothing to do
   }

   /// <summary>
   /// Navigates the main region to the add-record page with the method name and current 3D mode.
   /// </summary>
   private void OnAddRecord()
   {
      if (SelectedMethod is not OfflineMethodFileInfoDto method)
         throw new InvalidOperationException("A method must be selected!");

      // CanExecute only checks that some record exists, so a method holding only legacy records
      // gets a warning here instead.
      if (!method.Records.OfType<MethodRecordInfoDto>().Any())
      {
         _dialogService.ShowInfo(CommonStrings.Warning, Strings.MethodOnlyContainsLegacyRecords);
         return;
      }

      var navigationParams = NavigationPropertyNames.CreateMethodParameters(SelectedMethod.Name, null, false, IsIn3dMode, false, false);

      _regionManager.RequestNavigate("MainContent", Privenex.Infrastructure.MainContentNames.AddRecordPage, navigationParams);
   }

   /// <summary>
   /// Picks an archive path, optionally lets the user choose which records to include, then sends
   /// ExportMethod under a progress dialog; the extension and filter follow the 3D mode.
   /// </summary>
   private async Task OnExportMethodAsync()
   {
      if (SelectedMethod == null)
         throw new InvalidOperationException("A method must be selected!");

      var extensionsDto = await _mediator.Send(new GetMethodArchiveExtensions());
      var archiveExtension = IsIn3dMode ? extensionsDto.Method3dArchiveExtension : extensionsDto.Method2dArchiveExtension;
      var filters = ExportImportMethodDialogFilters(extensionsDto);

      var saveResult = _dialogService.SaveFile(_lastExportImportDirectory, SelectedMethod.Name, archiveExtension, filters);
      // Cancelling or an empty path ends the export before any folder is remembered or request
      // sent.
      if (saveResult.Canceled || string.IsNullOrWhiteSpace(saveResult.FileFullName))
         return;

      _lastExportImportDirectory = saveResult.FileInfo?.DirectoryName;

      // Empty arrays stand for a method without records; the selection dialog below replaces them
      // only when records exist.
      var selectedRecords = Array.Empty<string>();
      var usedCustomValues = Array.Empty<string>();
      var getMethodFileDtoQuery = new GetOfflineMethodFileInfo(SelectedMethod.Name, IsIn3dMode, true, false);
      var methodFileDto = await _mediator.Send(getMethodFileDtoQuery);
      if (methodFileDto.Records.Any())
      {
         var records = methodFileDto.Records.OfType<MethodRecordInfoDto>().ToArray();
         // Records start checked when no record is selected, otherwise only the one named like the
         // selected record; e.g. records A, B, C with B selected start with only B checked.
         var recordInfos = records.Select(item => new SelectableItemVm(item.Name, SelectedRecord == null || item.Name == SelectedRecord.Name, item.RecordSizeMb)).ToArray();
         var dialog = new SelectItemsDialogViewModel(Strings.ExportMethod, Strings.ExportMethodMsg, RequestStrings.Records, recordInfos, SelectedMethod.Name);
         if ((await _dialogService.ShowCustomDialog(dialog)).IsNegative())
            return;

         selectedRecords = dialog.GetSelectedItemNames();
         // Custom values come only from the chosen records and are de-duplicated, e.g. A using [x,
         // y] and B using [y] gives [x, y].
         usedCustomValues = records.Where(item => selectedRecords.Contains(item.Name)).SelectMany(item => item.UsedCustomValues).Distinct().ToArray();
      }

      // The same token source goes to the progress dialog and to the request; both are disposed
      // after the send.
      using var ct = new CancellationTokenSource();
      using (var progress = _dialogService.ShowProgressDialog(CommonStrings.Exporting, false, ct))
      {
         var exportRequest = new ExportMethod(SelectedMethod.Name, selectedRecords, usedCustomValues, saveResult.FileFullName!, IsIn3dMode, progress);
         await _mediator.Send(exportRequest, ct.Token);
      }

      await _dialogService.ShowInfo(CommonStrings.Info, Strings.MethodExported);
   }

   /// <summary>
   /// Picks an archive, checks free space on the application-data drive, confirms conflicts, then
   /// sends ImportMethod under a progress dialog and reloads the tab's list.
   /// </summary>
   private async Task OnImportMethodAsync()
   {
      var extensionsDto = await _mediator.Send(new GetMethodArchiveExtensions());
      var filters = ExportImportMethodDialogFilters(extensionsDto);

      var openResult = _dialogService.OpenFile(_lastExportImportDirectory, filters);
      if (openResult.Canceled || string.IsNullOrWhiteSpace(openResult.FileFullName))
         return;

      var appDataFolder = await _mediator.Send(new GetApplicationDataFolder());
      // Looks for the ready drive whose name equals the root of the application-data folder, e.g.
      // root C:\ matches drive C:\; when none matches, the space check is skipped.
      var appDataRoot = Path.GetPathRoot(appDataFolder);
      foreach (var drive in DriveInfo.GetDrives())
      {
         if (!drive.IsReady || drive.Name != appDataRoot)
            continue;

         using var zipStream = File.OpenRead(openResult.FileFullName);
         using var archive = new ZipArchive(zipStream, ZipArchiveMode.Read);
         // ZipArchiveEntry.Length is the uncompressed size, so free space is compared with the
         // unpacked total; e.g. entries of 40 MB and 60 MB need 100 MB free.
         var importSize = archive.Entries.Sum(item => item.Length);

         if (drive.AvailableFreeSpace < importSize)
         {
            await _dialogService.ShowInfo(Strings.ImportMethod, Strings.ImportMethodNotEnoughSpace);
            return;
         }

         break;
      }

      var conflictsQuery = new GetImportMethodConflicts(openResult.FileFullName);
      var conflicts = await _mediator.Send(conflictsQuery);
      // Each conflict goes on its own line below the question; a negative answer stops before
      // anything is imported.
      if (conflicts.Length != 0)
      {
         if ((await _dialogService.ShowQuestion(Strings.ImportMethod, Strings.ImportMethodQuestion + "\n\n" + string.Join("\n", conflicts))).IsNegative())
            return;
      }

      // The folder is remembered only once the import goes ahead.
      _lastExportImportDirectory = openResult.FileInfo?.DirectoryName;

      using var ct = new CancellationTokenSource();
      using (var progress = _dialogService.ShowProgressDialog(Strings.Importing, false, ct))
      {
         var importRequest = new ImportMethod(openResult.FileFullName, progress);
         await _mediator.Send(importRequest, ct.Token);
      }

      await _dialogService.ShowInfo(CommonStrings.Info, Strings.MethodImported);
      SelectedTabVm.RefreshMethodList();
   }

   /// <summary>
   /// Builds a single-entry file dialog filter in the "label|*.ext" form; export and import share
   /// it, so only archives of the active mode are listed.
   /// </summary>
   private string ExportImportMethodDialogFilters(MethodArchiveExtensionsDto extensionsDto) => !IsIn3dMode
      ? $"{Strings.Method2dArchives}|*.{extensionsDto.Method2dArchiveExtension}"
      : $"{Strings.Method3dArchives}|*.{extensionsDto.Method3dArchiveExtension}";

   private void OnRenameMethod() => OnRenameMethodAsync().WithLogger(Log, _dialogService, Strings.RenameMethodFailed);

   private async Task OnRenameMethodAsync()
   {
      if (SelectedMethod == null)
         throw new InvalidOperationException("Method must be selected.");

      var allMethodNames = await _mediator.Send(new GetAllExistingMethodNames(IsIn3dMode));
      List<string>? allCalibrationNames = null;
      // Offline-only methods also get the calibration names of the current mode for the dialog;
      // other methods pass null.
      if (SelectedMethod is OfflineMethodFileInfoDto offMethod && offMethod.IsOfflineOnly)
      {
         if (IsIn3dMode)
            allCalibrationNames = await _mediator.Send(new GetAllCalibrationNames3D());
         else
            allCalibrationNames = await _mediator.Send(new GetAllCalibrationNames2D());
      }
      var vm = new RenameMethodDialogVm(SelectedMethod.Name, allMethodNames, allCalibrationNames);
      // A new name differing only in letter case counts as unchanged, e.g. Foo to FOO sends
      // nothing.
      if (!(await _dialogService.ShowCustomDialog(vm)).IsAffirmative() || string.Equals(SelectedMethod.Name, vm.MethodName, StringComparison.OrdinalIgnoreCase))
         return;

      await _mediator.Send(new RenameMethod(SelectedMethod.Name, vm.MethodName, IsIn3dMode));
      // The local DTO is renamed too, and the list reloads with the new name passed in.
      SelectedMethod.Name = vm.MethodName;
      SelectedTabVm.RefreshMethodList(vm.MethodName);
   }

   private void OnCreateShortcut() => OnCreateShortcutAsync().WithLogger(Log, _dialogService, Strings.CreateShortcutFailed);

   private async Task OnCreateShortcutAsync()
   {
      if (SelectedMethod == null)
         throw new InvalidOperationException("A method must be selected!");

      // Shortcut files use the .lnk extension and share the remembered folder with export and
      // import.
      var filter = Strings.MethodShortcuts + "|*.lnk";
      var saveResult = _dialogService.SaveFile(_lastExportImportDirectory, SelectedMethod.Name, "lnk", filter);
      if (saveResult.Canceled || string.IsNullOrWhiteSpace(saveResult.FileFullName))
         return;

      _lastExportImportDirectory = saveResult.FileInfo?.DirectoryName;

      var request = new CreateMethodShortcut(saveResult.FileFullName, SelectedMethod.Name, IsIn3dMode);
      await _mediator.Send(request);

      await _dialogService.ShowInfo(CommonStrings.Info, Strings.ShortcutCreated);
   }

   private void OnSwapCalibration() => OnSwapCalibrationAsync().WithLogger(Log, _dialogService, Strings.SwapCalibrationFailed);

   private async Task OnSwapCalibrationAsync()
   {
      // The method is preferred over the record when both are MethodFileInfoDto; SelectedMethod
      // must be set either way because the record swap needs its name.
      var fileInfoDto = SelectedMethod as MethodFileInfoDto ?? SelectedRecord as MethodFileInfoDto;
      if (SelectedMethod == null || fileInfoDto == null)
      {
         throw new InvalidOperationException("A realtime method or an offline record must be selected!");
      }

      var getCalibrationFileInfosQuery = !IsIn3dMode ? (GetAllCalibrationFileInfosBase)new GetAllCalibrationFileInfos2D(false, false, false) : new GetAllCalibrationFileInfos3D(false, false, false);
      var allCalibrationFileInfos = await _mediator.Send(getCalibrationFileInfosQuery);
      // Record DTOs carry their own camera list; otherwise the cameras come from the calibration
      // with the matching name, and Single throws if there is none or more than one.
      var currentCalibrationCameras = fileInfoDto is MethodRecordInfoDto methodRecordInfoDto
         ? methodRecordInfoDto.CalibrationCameras
         : ((CalibrationFileInfoDto)allCalibrationFileInfos.Single(item => item.Name == fileInfoDto.CalibrationName)).Cameras;
      // Only calibrations with the same cameras in the same order are offered; e.g. current [1, 2]
      // accepts [1, 2] but not [2, 1].
      var calibrationNames = allCalibrationFileInfos.OfType<CalibrationFileInfoDto>().Where(item => item.Cameras.SequenceEqual(currentCalibrationCameras)).Select(item => item.Name).ToList();
      if (calibrationNames.Count == 0)
      {
         await _dialogService.ShowInfo(CommonStrings.Warning, Strings.NoApplicableCalibrationFound);
         return;
      }

      var vm = new SwapCalibrationDialogVm(calibrationNames, fileInfoDto.CalibrationName);
      if ((await _dialogService.ShowCustomDialog(vm)).IsNegative())
         return;

      // For a method, keeping the current calibration sends nothing; with a record selected the
      // swap is sent even then.
      if (SelectedRecord == null && vm.SelectedCalibrationId == fileInfoDto.CalibrationName)
         return;

      // With a record selected the swap targets that record inside the selected method, otherwise
      // the method itself.
      IRequest swapCalibration = SelectedRecord != null
         ? new SwapCalibrationInRecord(SelectedMethod.Name, SelectedRecord.Name, vm.SelectedCalibrationId, IsIn3dMode)
         : new SwapCalibrationInMethod(fileInfoDto.Name, vm.SelectedCalibrationId, IsIn3dMode);

      await _mediator.Send(swapCalibration);
      _selectedTabVm.RefreshSelectedMethodListItem(false);
   }

   private void OnRevertCalibration() => OnRevertCalibrationAsync().WithLogger(Log, _dialogService, Strings.RevertCalibrationFailed);

   private async Task OnRevertCalibrationAsync()
   {
      if (SelectedMethod == null)
         throw new InvalidOperationException("A method must be selected!");

      // These guards repeat the command's CanExecute test, so a call without a non-offline-only
      // MethodRecordInfoDto throws into WithLogger's handling.
      if (SelectedRecord is not MethodRecordInfoDto recordDto)
         throw new InvalidOperationException("A record must be selected!");

      if (recordDto.IsOfflineOnly)
         throw new InvalidOperationException("Cannot revert calibration for offline-only records.");

      if ((await _dialogService.ShowQuestion(Strings.RevertCalibration, Strings.RevertCalibrationQuestionV2)).IsNegative())
         return;

      var request = new RevertOfflineCalibrationToRealtime(SelectedMethod.Name, SelectedRecord.Name, IsIn3dMode);
      await _mediator.Send(request);

      SelectedTabVm.RefreshSelectedMethodListItem(false);
   }

   private void OnRenameRecord() => RenameRecordAsync().WithLogger(Log, _dialogService, CommonStrings.RenameRecordFailed);

   private async Task RenameRecordAsync()
   {
      if (SelectedMethod == null || SelectedRecord == null)
         throw new InvalidOperationException("A record must be selected!");

      // Legacy records are refused with a message before any dialog opens.
      if (SelectedRecord is LegacyMethodRecordInfoDto)
      {
         await _dialogService.ShowInfo(CommonStrings.RenameRecord, Strings.LegacyRecordActionNotAllowed);
         return;
      }

      // SelectedRecord is only ever set from the offline tab, so the method is read as offline;
      // all record names, legacy ones included, go to the dialog.
      var recordsNames = ((OfflineMethodFileInfoDto)SelectedMethod).Records.Select(r => r.Name).ToList();

      var vm = new RenameRecordDialogVm(SelectedRecord.Name, recordsNames);
      // Unlike the method rename, this comparison is case-sensitive, so Rec to REC is sent.
      if (!(await _dialogService.ShowCustomDialog(vm)).IsAffirmative() || SelectedRecord.Name == vm.RecordName)
         return;

      await _mediator.Send(new RenameRecord(SelectedMethod.Name, SelectedRecord.Name, vm.RecordName, IsIn3dMode));
      SelectedRecord.Name = vm.RecordName;

      SelectedTabVm.RefreshMethodList();
   }

   private void OnDeleteRecords() => DeleteRecordsAsync().WithLogger(Log, _dialogService, Strings.DeleteRecordsFailed);

   private async Task DeleteRecordsAsync()
   {
      if (SelectedMethod == null)
         throw new InvalidOperationException("Method must be selected.");

      var methodInfoQuery = new GetOfflineMethodFileInfo(SelectedMethod.Name, IsIn3dMode, true, true);
      var methodInfo = await _mediator.Send(methodInfoQuery);
      // Legacy records are hidden from the dialog but still counted in methodInfo.Records.
      var recordsToDisplay = methodInfo.Records.Where(item => item is not LegacyMethodRecordInfoDto).ToArray();

      string[] recordsToDelete = [];
      bool deleteAllRecords;
      if (recordsToDisplay.Any())
      {
         var items = recordsToDisplay.Select(item => new SelectableItemVm(item.Name, true, (item as MethodRecordInfoDto)?.RecordSizeMb)).ToArray();
         var dialog = new SelectItemsDialogViewModel(Strings.DeleteRecords, Strings.DeleteRecordsMsg, RequestStrings.Records, items, SelectedMethod.Name);
         if ((await _dialogService.ShowCustomDialog(dialog)).IsNegative())
            return;

         recordsToDelete = dialog.GetSelectedItemNames();
         if (recordsToDelete.Length == 0)
            return;

         // Counts against all records, so with legacy records present this stays false; e.g. 3
         // records with 1 legacy, choosing both shown ones gives 2 != 3 and deletes them one by
         // one.
         deleteAllRecords = recordsToDelete.Length == methodInfo.Records.Count;
      }
      else
      {
         // Without deletable records the user only confirms, and the whole method is cleared.
         if ((await _dialogService.ShowQuestion(Strings.DeleteRecords, $"{Strings.DeleteRecordsQuestion}\n\n{SelectedMethod.Name}")).IsNegative())
            return;

         deleteAllRecords = true;
      }

      // Clearing all records takes one ClearMethod request; a partial choice sends one
      // DeleteRecord per name.
      using (_dialogService.ShowProgressDialog(Strings.DeletingSelectedRecords, cancellable: true))
      {
         if (deleteAllRecords)
         {
            await _mediator.Send(new ClearMethod(SelectedMethod.Name, IsIn3dMode, false));
         }
         else
         {
            foreach (var recordName in recordsToDelete)
               await _mediator.Send(new DeleteRecord(SelectedMethod.Name, recordName, IsIn3dMode));
         }
      }

      // Clearing changes the method itself, so the whole list reloads; a partial deletion
      // refreshes only the selected item.
      if (deleteAllRecords)
         SelectedTabVm.RefreshMethodList();
      else
         SelectedTabVm.RefreshSelectedMethodListItem(true);
   }

   private void OnDeleteRecord() => OnDeleteRecordAsync().WithLogger(Log, _dialogService, Strings.DeleteRecordFailed);

   private async Task OnDeleteRecordAsync()
   {
      if (SelectedMethod == null || SelectedRecord == null)
         throw new InvalidOperationException("A record must be selected!");

      if (SelectedRecord is LegacyMethodRecordInfoDto)
      {
         await _dialogService.ShowInfo(Strings.DeleteRecord, Strings.LegacyRecordActionNotAllowed);
         return;
      }

      if ((await _dialogService.ShowQuestion(Strings.DeleteRecord, $"{Strings.DeleteRecordQuestion}\n\n{SelectedRecord.Name}")).IsNegative())
         return;

      var method = SelectedMethod as OfflineMethodFileInfoDto;
      // Computed before deletion; a method that is not offline yields null == 1, which is false,
      // so only the item is refreshed.
      var isLastRecord = method?.Records.Count == 1;

      using (_dialogService.ShowProgressDialog($"{Strings.DeletingSelectedRecord} '{SelectedRecord.Name}'...", cancellable: true))
         await _mediator.Send(new DeleteRecord(SelectedMethod.Name, SelectedRecord.Name, IsIn3dMode));

      if (isLastRecord)
         SelectedTabVm.RefreshMethodList();
      else
         SelectedTabVm.RefreshSelectedMethodListItem(true);

      // The deleted record is dropped from the page's mirror, which also updates the delete
      // command choice.
      SelectedRecord = null;
   }

   private void OnRenameResults() => RenameResultsAsync().WithLogger(Log, _dialogService, CommonStrings.RenameResultsFailed);

   private async Task RenameResultsAsync()
   {
      // The record must be a MethodRecordInfoDto because its results list supplies the existing
      // names for the dialog.
      if (SelectedMethod == null || SelectedRecord is not MethodRecordInfoDto recordInfo || SelectedResults == null)
         throw new InvalidOperationException("Results must be selected!");

      var resultNames = recordInfo.Results.Select(r => r.ResultsName).ToList();
      var vm = new RenameResultsDialogVm(SelectedResults.ResultsName, resultNames);
      if (!(await _dialogService.ShowCustomDialog(vm)).IsAffirmative() || SelectedResults.ResultsName == vm.ResultsName)
         return;

      await _mediator.Send(new RenameResults(SelectedMethod.Name, SelectedRecord.Name, SelectedResults.ResultsName, vm.ResultsName, IsIn3dMode));
      SelectedResults.ResultsName = vm.ResultsName;

      SelectedTabVm.RefreshMethodList();
   }

   private void OnDeleteMethodResults() => DeleteResultsFromMethodAsync().WithLogger(Log, _dialogService, Strings.DeleteAllResultsFailed);

   /// <summary>
   /// Confirms with the method name, sends one ClearMethod request and refreshes only the method's
   /// list item.
   /// </summary>
   private async Task DeleteResultsFromMethodAsync()
   {
      if (SelectedMethod == null)
         throw new InvalidOperationException("A method must be selected!");

      if ((await _dialogService.ShowQuestion(Strings.DeleteAllResults, $"{Strings.DeleteAllResultsFromMethodQuestion}\n\n{SelectedMethod.Name}")).IsNegative())
         return;

      await _mediator.Send(new ClearMethod(SelectedMethod.Name, IsIn3dMode, true));

      SelectedTabVm.RefreshSelectedMethodListItem(true);
   }

   private void OnDeleteRecordResults() => DeleteRecordResultsAsync().WithLogger(Log, _dialogService, Strings.DeleteResultsFailed);

   private async Task DeleteRecordResultsAsync()
   {
      if (SelectedMethod == null || SelectedRecord is not MethodRecordInfoDto recordInfo)
         throw new InvalidOperationException("A record must be selected!");

      // Every result starts checked; an empty choice ends without deleting.
      var itemsData = recordInfo.Results.Select(item => new SelectableItemVm(item.ResultsName, true)).ToArray();
      var dialog = new SelectItemsDialogViewModel(Strings.DeleteResults, Strings.DeleteResultsMsg, RequestStrings.Results, itemsData, recordInfo.Name);
      if ((await _dialogService.ShowCustomDialog(dialog)).IsNegative())
         return;

      var resultsToDelete = dialog.GetSelectedItemNames();
      if (resultsToDelete.Length == 0)
         return;

      using (_dialogService.ShowProgressDialog(Strings.DeletingSelectedResults, cancellable: true))
      {
         // Choosing every result clears the record in one request, e.g. 3 of 3; 2 of 3 sends two
         // DeleteSavedResults requests.
         if (resultsToDelete.Length == recordInfo.Results.Count)
         {
            await _mediator.Send(new ClearRecord(SelectedMethod.Name, recordInfo.Name, IsIn3dMode));
         }
         else
         {
            foreach (var resultName in resultsToDelete)
                await _mediator.Send(new DeleteSavedResults(SelectedMethod.Name, recordInfo.Name, resultName, IsIn3dMode));
         }
      }

      SelectedTabVm.RefreshSelectedMethodListItem(true);
   }

   private void OnDeleteResults() => DeleteResultsAsync().WithLogger(Log, _dialogService, Strings.DeleteResultsFailed);

   private async Task DeleteResultsAsync()
   {
      if (SelectedMethod == null || SelectedRecord == null || SelectedResults == null)
         throw new InvalidOperationException("Results must be selected!");

      if ((await _dialogService.ShowQuestion(Strings.DeleteResults, $"{Strings.DeleteResultsQuestion}\n\n{SelectedResults.ResultsName}")).IsNegative())
         return;

      await _mediator.Send(new DeleteSavedResults(SelectedMethod.Name, SelectedRecord.Name, SelectedResults.ResultsName, IsIn3dMode));

      SelectedTabVm.RefreshSelectedMethodListItem(true);

      // The page clears its results mirror once the entry is deleted.
      SelectedResults = null;
   }

   private void OnDeleteMethod() => OnDeleteMethodAsync().WithLogger(Log, _dialogService, Strings.DeleteMethodFailed);

   private async Task OnDeleteMethodAsync()
   {
      if (SelectedMethod == null)
         throw new InvalidOperationException("Method must be selected.");

      var question = Strings.DeleteMethodQuestion;
      // A realtime method with CanPostProcess, or an offline method that is not offline-only, gets
      // an extra message appended to the question.
      if (SelectedTabVm == RealtimeMethodsOverviewVm && SelectedMethod is RealtimeMethodFileInfoDto rtDto && rtDto.CanPostProcess)
         question += " " + Strings.DeleteOfflineMethodMsg;
      else if (SelectedTabVm == OfflineMethodsOverviewVm && SelectedMethod is OfflineMethodFileInfoDto offDto && !offDto.IsOfflineOnly)
         question += " " + Strings.DeleteRealtimeMethodMsg;

      question += "\n\n" + SelectedMethod.Name;
      if ((await _dialogService.ShowQuestion(Strings.DeleteMethod, question)).IsNegative())
         return;

      using (_dialogService.ShowProgressDialog($"{Strings.DeletingSelectedMethod} '{SelectedMethod.Name}'...", cancellable: true))
      {
         // The request type follows the 3D mode, as in the multi-method deletion.
         DeleteMethodFileBase deleteRequest = !IsIn3dMode
            ? new DeleteMethodFile2D(SelectedMethod.Name)
            : new DeleteMethodFile3D(SelectedMethod.Name);

         await _mediator.Send(deleteRequest);
      }

      SelectedTabVm.RefreshMethodList();
   }

   private void OnDeleteMethods() => OnDeleteMethodsAsync().WithLogger(Log, _dialogService, Strings.DeleteMethodsFailed);

   private async Task OnDeleteMethodsAsync()
   {
      // Checks the active tab's list, whereas the command's CanExecute also needs a selected
      // method.
      if (SelectedTabVm.MethodList.Count == 0)
         throw new InvalidOperationException("There must be at least one method to delete.");

      var deletionMsg = Strings.DeleteMethodsMsg;
      // Appends the extra message when any listed method meets the same condition used for single
      // deletion.
      if (IsRealtimeSelected && SelectedTabVm.MethodList.OfType<RealtimeMethodFileInfoDto>().Any(item => item.CanPostProcess))
         deletionMsg += " " + Strings.DeleteOfflineMethodsMsg;
      else if (IsOfflineSelected && SelectedTabVm.MethodList.OfType<OfflineMethodFileInfoDto>().Any(item => !item.IsOfflineOnly))
         deletionMsg += " " + Strings.DeleteRealtimeMethodsMsg;

      // Only the currently selected method starts checked.
      var methodInfos = SelectedTabVm.MethodList.Select(item => new SelectableItemVm(item.Name, item.Name == SelectedMethod?.Name)).ToArray();
      var dialog = new SelectItemsDialogViewModel(Strings.DeleteMethods, deletionMsg, Strings.Methods, methodInfos);
      if ((await _dialogService.ShowCustomDialog(dialog)).IsNegative())
         return;

      var methodsToDelete = dialog.GetSelectedItemNames();
      if (methodsToDelete.Length == 0)
         return;

      using (_dialogService.ShowProgressDialog(Strings.DeletingSelectedMethods, cancellable: true))
      {
         // One delete request per chosen name, all under one progress dialog, and the list reloads
         // once at the end.
         foreach (var method in methodsToDelete)
         {
            DeleteMethodFileBase deleteRequest = !IsIn3dMode
               ? new DeleteMethodFile2D(method)
               : new DeleteMethodFile3D(method);

            await _mediator.Send(deleteRequest);
         }
      }

      SelectedTabVm.RefreshMethodList();
   }

   /// <summary>
   /// Setting SelectedTabVm swaps the subscription and pushes the 3D mode before the list reloads
   /// with the optional method id.
   /// </summary>
   private void OnSwitchOverview(IMethodTabVm vm, string? methodId = null)
   {
      SelectedTabVm = vm;
      SelectedTabVm.RefreshMethodList(methodId);
   }

   /// <summary>
   /// Forwards selection changes from the active tab; record and results are read from the offline
   /// view model whichever tab raised the event.
   /// </summary>
   private void SelectedOverviewVmOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
   {
      switch (e.PropertyName)
      {
         case nameof(IMethodTabVm.SelectedMethod):
            SelectedMethod = _selectedTabVm.SelectedMethod;
            break;
         case nameof(IOfflineMethodsOverviewVm.SelectedRecord):
            SelectedRecord = OfflineMethodsOverviewVm.SelectedRecord;
            break;
         case nameof(IOfflineMethodsOverviewVm.SelectedResults):
            SelectedResults = OfflineMethodsOverviewVm.SelectedResults;
            break;
      }
   }

   /// <summary>
   /// Only the realtime tab receives the admin flag here; the setter's notification also re-queries
   /// the admin-gated commands.
   /// </summary>
   private async Task CheckCurrentUserAsync()
   {
      var isAdmin = await _mediator.Send(new IsAdminLoggedIn());

      IsAdminLoggedIn = isAdmin;
      RealtimeMethodsOverviewVm.IsAdminLoggedIn = IsAdminLoggedIn;
   }

   /// <summary>
   /// Derived properties are raised by name through this too, and ObservesProperty in the
   /// constructor listens to the same event.
   /// </summary>
   protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
