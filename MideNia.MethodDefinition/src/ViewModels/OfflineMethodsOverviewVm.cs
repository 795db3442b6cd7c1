/*
 * View model for the offline methods overview. It lists post-processable methods, their records
 * and their results as a three-level selection, and it drives opening, migrating, editing and
 * previewing them. Selecting a results entry also selects the record that holds it, and selecting
 * a record also selects the method that holds it. Refreshes reload the data through the mediator
 * and then find the previous selections again by name, because the fetched DTOs are new instances.
 * Preview loads run one after another on a chained NotifyTask, and each load drops its result if
 * the selected record changed meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using MideNia.Calibration.ViewModels;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Workflow;
using MideNia.MethodDefinition.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using Privenex.Infrastructure;
using MediatR;
using Microsoft.Win32;
using Nito.Mvvm;
using Prism.Commands;
using Prism.Regions;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;
using Utils.Wpf.Ui.Dialogs.Messages;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using GalriNor.Types.Wpf;

namespace MideNia.MethodDefinition.ViewModels;

public class OfflineMethodsOverviewVm : MethodsOverviewVm, IOfflineMethodsOverviewVm
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="OfflineMethodsOverviewVm" /> class.
    /// </summary>
    public OfflineMethodsOverviewVm(
        IDialogService dialogService,
        IMediator mediator,
        IRegionManager regionManager,
        IUiWorkflowManager uiWorkflowManager,
        ILicenseManager licenseManager)
        : base(dialogService, mediator, regionManager, uiWorkflowManager)
    {
        // The offline overview always counts as admin, so CanChangePlaneOffset depends only on
        // whether a record is selected.
        IsAdminLoggedIn = true;

        _licenseManager = licenseManager;
        _regionManager = regionManager;

        // The Sigma licence is read once here, so IsOpenResultsExternallyVisible will not reflect
        // licence changes made after construction.
        IsSigmaSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.M27Standard);

        // The 2D creation commands are enabled only outside 3D mode, and ObservesProperty
        // re-queries CanExecute when IsIn3dMode changes. The bool argument picks the full
        // calibration (true) or the simple calibration (false) for the wizard.
        CreateMethod2dWithFullCalibrationCommand = new DelegateCommand(() => OnCreateMethod2D(true), () => !IsIn3dMode)
            .ObservesProperty(() => IsIn3dMode);
        CreateMethod2dWithSimpleCalibrationCommand = new DelegateCommand(() => OnCreateMethod2D(false), () => !IsIn3dMode)
            .ObservesProperty(() => IsIn3dMode);
        CreateMethod3dWithCalibrationCommand =
            new DelegateCommand(OnCreateMethod3D, () => IsIn3dMode)
                .ObservesProperty(() => IsIn3dMode);
        // The command observes SelectedMethod and SelectedRecord because CanOpenMethod reads both.
        // Without those observations the button state would go stale after a selection change.
        PostProcessMethodCommand = new DelegateCommand(OpenMethodForPostProcess, () => CanOpenMethod && IsInputEnabled)
            .ObservesProperty(() => IsInputEnabled)
            .ObservesProperty(() => SelectedMethod)
            .ObservesProperty(() => SelectedRecord);
        // Only input state gates this command. Whether it is shown at all is decided by
        // IsOpenResultsExternallyVisible.
        OpenResultsExternallyCommand = new DelegateCommand(OpenResultsExternally, () => IsInputEnabled)
            .ObservesProperty(() => SelectedMethod);

        // The dialog flows run fire-and-forget. WithLogger logs any exception and reports it
        // through the dialog service instead of letting it escape the command.
        ChangeScaleCompensationFactorCommand =
            new DelegateCommand<MethodRecordInfoDto>(info => ChangeScaleCompensationFactorAsync(info).WithLogger(Log, DialogService));
        ChangeMethodNotesCommand =
            new DelegateCommand<MethodRecordInfoDto>(info => ChangeMethodNotesAsync(info).WithLogger(Log, DialogService));
    }

    #endregion

    #region Properties

    #region ViewModel Properties

    public override FileInfoDto SelectedMethod => base.SelectedMethod;

    /// <summary>
    /// Gets a value indicating whether there is a selected record.
    /// </summary>
    [BindableProperty]
    public bool HasSelectedRecord => SelectedRecord is not null;

    /// <inheritdoc />
    [BindableProperty(PreventConditionChecks = true)]
    public FileInfoDto? SelectedRecord
    {
        get => _selectedRecord;
        set
        {
            // The equality guard keeps a repeated assignment of the same record from re-running
            // the owning-method lookup.
            if (Equals(_selectedRecord, value)) return;
            if (value is not null)
            {
                // The owning method is found by record membership. If no offline method contains
                // the record, SelectedMethod becomes null. Assigning null only clears the record
                // and leaves the method as it was.
                SelectedMethod = MethodList.OfType<OfflineMethodFileInfoDto>()
                    .FirstOrDefault(item => item.Records.Contains(value));
            }
            _selectedRecord = value;
        }
    }

    public override bool IsAdminLoggedIn => base.IsAdminLoggedIn;

    /// <summary>
    /// Legacy records or no selection give false, so the thickness field is hidden.
    /// </summary>
    [BindableProperty]
    public override bool CanSeeSpecimenThickness
        => SelectedRecord is MethodRecordInfoDto { SpecimenThickness: not null };

    [BindableProperty]
    public override bool CanSeeSpecimenDiameter
        => SelectedRecord is MethodRecordInfoDto { SpecimenDiameter: not null };

    [BindableProperty]
    public override bool CanSeeDistanceToMeasuringPlane
        => SelectedRecord is MethodRecordInfoDto { DistanceToMeasuringPlane: not null };

    [BindableProperty]
    public override bool CanChangePlaneOffset
        => IsAdminLoggedIn && SelectedRecord is not null;

    [BindableProperty(PreventConditionChecks = true)]
    public MethodResultsInfoDto? SelectedResults
    {
        get => _selectedResults;
        set
        {
            if (Equals(_selectedResults, value)) return;
            if (value is not null)
            {
                // First throws if no record in MethodList holds these results, so callers must
                // assign results taken from the current list. Assigning the record here in turn
                // selects its method through the SelectedRecord setter.
                SelectedRecord = MethodList.OfType<OfflineMethodFileInfoDto>()
                    .SelectMany(item => item.Records.OfType<MethodRecordInfoDto>())
                    .First(item => item.Results.Contains(value));
            }
            _selectedResults = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether is <see cref="ICommand" /> used to create new 2D-method using the full calibration.
    /// </summary>
    public ICommand CreateMethod2dWithFullCalibrationCommand { get; }

    /// <summary>
    /// Gets a value indicating whether is <see cref="ICommand" /> used to create new 2D-method using the simple calibration.
    /// </summary>
    public ICommand CreateMethod2dWithSimpleCalibrationCommand { get; }

    /// <summary>
    /// Gets a value indicating whether is <see cref="ICommand" /> used to create new 3D-method.
    /// </summary>
    public ICommand CreateMethod3dWithCalibrationCommand { get; }

    /// <summary>
    /// Gets a value indicating whether is <see cref="ICommand" /> used for opening selected methods for post-processing.
    /// </summary>
    public ICommand PostProcessMethodCommand { get; }

    /// <summary>
    /// Gets a value indicating whether is <see cref="ICommand" /> used for opening selected measurements in the default web browser.
    /// </summary>
    public ICommand OpenResultsExternallyCommand { get; }

    /// <inheritdoc />
    [BindableProperty(PreventConditionChecks = true)]
    public bool IsOpenResultsExternallyVisible => SelectedResults is not null && IsSigmaSupportedByLicense && IsResultsFileAssociationFound;

    /// <summary>
    /// Set once in the constructor from the licence check.
    /// </summary>
    [BindableProperty(PreventConditionChecks = true)]
    private bool IsSigmaSupportedByLicense { get; set; }

    /// <summary>
    /// Filled on the first list refresh by asking whether results files can be opened externally.
    /// </summary>
    [BindableProperty(PreventConditionChecks = true)]
    private bool IsResultsFileAssociationFound { get; set; }

    /// <summary>
    /// A null record passes the pattern `not { CanBeLoaded: false }`. So, for example, a loadable
    /// method with no record selected can be opened, and a selected record flagged non-loadable
    /// blocks it.
    /// </summary>
    [BindableProperty]
    private bool CanOpenMethod => SelectedMethod is { CanBeLoaded: true } && SelectedRecord is not { CanBeLoaded: false };

    [BindableProperty]
    public bool HasPreviewImages => PreviewImages is not null;

    [BindableProperty]
    public IReadOnlyList<BitmapSource>? PreviewImages { get; private set; }

    /// <summary>
    /// Gets a value indicating whether is <see cref="ICommand" /> used to update the scale compensation factor.
    /// </summary>
    public DelegateCommand<MethodRecordInfoDto> ChangeScaleCompensationFactorCommand { get; }

    /// <summary>
    /// Gets a value indicating whether is <see cref="ICommand" /> used to edit Notes container in the selected method file.
    /// </summary>
    public DelegateCommand<MethodRecordInfoDto> ChangeMethodNotesCommand { get; }

    #endregion
    #endregion

    #region Private Methods
    #region Offline Methods

    /// <summary>
    /// Works out which record to preview and queues the load. With no record selected, it falls
    /// back to the method's latest record, matched by name. SingleOrDefault throws if two records
    /// share that name.
    /// </summary>
    public void UpdatePreviewImages()
    {
        var recordInfo = SelectedRecord;
        if (recordInfo is null)
        {
            var methodInfo = SelectedMethod;
            if (methodInfo is OfflineMethodFileInfoDto offlineMethod)
            {
                recordInfo = offlineMethod.Records.SingleOrDefault(item => item.Name == offlineMethod.LatestRecordName);
            }
        }

        // Only full records get previews. Legacy records and the no-record case clear the images.
        if (recordInfo is MethodRecordInfoDto info)
        {
            // While a previous load is still running, the new load is chained after it, and Unwrap
            // flattens the Task<Task>. This keeps an older load from writing PreviewImages after a
            // newer one has finished.
            if (_notifyTask?.IsNotCompleted == true)
            {
                _notifyTask = NotifyTask.Create(_notifyTask.Task.ContinueWith(_ => GetPreviewImagesAsync(info)).Unwrap());
            }
            else
            {
                _notifyTask = NotifyTask.Create(GetPreviewImagesAsync(info));
            }
        }
        else
        {
            if (_notifyTask?.IsNotCompleted == true)
            {
                // Clearing is chained as well, so a load still in flight cannot set images after
                // they were cleared.
                _notifyTask = NotifyTask.Create(_notifyTask.Task.ContinueWith(_ => { PreviewImages = null; }));
            }
            else
            {
                PreviewImages = null;
            }
        }
    }

    /// <summary>
    /// Opens the selected method for post-processing.
    /// </summary>
    private void OpenMethodForPostProcess()
    {
        OpenMethodForPostProcessAsync().WithLogger(Log, DialogService, Strings.OpenPostProcessMethodFailed);
    }

    /// <summary>
    /// The steps run in order: check the licence, open results directly if results are selected,
    /// otherwise offer legacy migration, then open the record for post-processing.
    /// </summary>
    private async Task OpenMethodForPostProcessAsync()
    {
        if (SelectedMethod is null) throw new InvalidOperationException("Method must be selected.");
        if (!SelectedMethod.CanBeLoaded) throw new InvalidOperationException("Method cannot be loaded.");

        // Without the Thorough feature, the user gets an info message and nothing is opened.
        if (!_licenseManager.IsFeatureAvailable(Feature.M27Thorough))
        {
            await DialogService.ShowInfo(Common.Resources.Strings.OpenOfflineMethodTitle, Common.Resources.Strings.OpenOfflineMethodWarning)
                .ConfigureAwait(true);

            return;
        }

        if (SelectedResults is not null)
        {
            if (SelectedRecord is null) throw new InvalidOperationException("Logic error - results are selected, but a record is not.");

            // The wait cursor disables input for the duration of the open. Disposing the wait
            // cursor turns input back on, even when the open throws.
            using (UiEnabler.CreateWaitCursor(disabled => IsInputEnabled = !disabled))
            {
                await UiWorkflowManager.OpenOfflineMethodResultsAsync(
                        SelectedMethod.Name, SelectedRecord.Name, SelectedResults.ResultsName, IsIn3dMode)
                    .ConfigureAwait(true);
            }

            return;
        }

        // With no record selected, the workflow opens the latest record. That latest record is
        // therefore the one checked for the legacy format, and declining its migration cancels the
        // open.
        if (SelectedRecord is null)
        {
            var latestRecord = await Mediator.Send(new GetLatestRecordInfo(SelectedMethod.Name, IsIn3dMode)).ConfigureAwait(true);
            if (latestRecord is LegacyMethodRecordInfoDto && !await MigrateLegacyRecordAsync(SelectedMethod.Name, latestRecord.Name))
            {
                return;
            }
        }
        else if (SelectedRecord is LegacyMethodRecordInfoDto selectedLegacyRecord
                 && !await MigrateLegacyRecordAsync(SelectedMethod.Name, selectedLegacyRecord.Name))
        {
            return;
        }

        using (UiEnabler.CreateWaitCursor(disabled => IsInputEnabled = !disabled))
        {
            // A null record name is passed when no record is selected, which leaves the choice of
            // record to the workflow.
            await UiWorkflowManager.OpenMethodForPostProcessAsync(SelectedMethod.Name, SelectedRecord?.Name, IsIn3dMode)
                .ConfigureAwait(true);
        }
    }

    private void OpenResultsExternally()
    {
        OpenResultsExternallyAsync().WithLogger(Log, DialogService, Strings.OpenResultsExternallyFailed);
    }

    private async Task OpenResultsExternallyAsync()
    {
        // CanExecute only checks input state, so these guards are the place where a missing
        // method, record or results selection is caught.
        if (SelectedMethod is null) throw new InvalidOperationException("Logic error - method is not selected.");
        if (SelectedRecord is null) throw new InvalidOperationException("Logic error - record is not selected.");
        if (SelectedResults is null) throw new InvalidOperationException("Logic error - results are not selected.");

        await Mediator.Send(new OpenSavedResultsFile(SelectedMethod.Name, SelectedRecord.Name, SelectedResults.ResultsName, IsIn3dMode)).ConfigureAwait(true);
    }

    /// <summary>
    /// Reloads the list of methods and tries to select the previously selected one.
    /// </summary>
    protected override async Task RefreshMethodListAsync(string methodId)
    {
        // The list is emptied before loading. The progress dialog is disposed once the new items
        // are added.
        MethodList.Clear();
        using (DialogService.ShowProgressDialog(Strings.LoadingMethods))
        {
            var methodsList = await Mediator.Send(new GetAllPostProcessableMethodInfos(IsIn3dMode)).ConfigureAwait(true);
            MethodList.AddRange(methodsList);
        }

        // An explicitly requested method wins. Otherwise the current method is looked up again by
        // name so the selection points at the freshly loaded instance.
        if (methodId is not null && MethodList.Any(item => item.Name == methodId))
        {
            SelectedMethod = MethodList.First(item => item.Name == methodId);
        }
        else if (SelectedMethod is not null) // Don't overtake automatic selection.
        {
            SelectedMethod = MethodList.FirstOrDefault(item => item.Name == SelectedMethod.Name);
        }

        // When nothing matched, or the list is empty, the first method is selected (null for an
        // empty list) and the record and results selections are cleared.
        if (SelectedMethod is null)
        {
            SelectedMethod = MethodList.FirstOrDefault();
            SelectedRecord = null;
            SelectedResults = null;
        }
        else if (SelectedResults is not null)
        {
            // Results are matched by ResultsName across all records of the reloaded method. The
            // setter then re-selects the owning record as well.
            SelectedResults = ((OfflineMethodFileInfoDto)SelectedMethod)?
                .Records.OfType<MethodRecordInfoDto>().SelectMany(item => item.Results)
                .FirstOrDefault(item => item.ResultsName == SelectedResults.ResultsName);
        }
        else if (SelectedRecord is not null)
        {
            // Records are matched by name against the reloaded method's records.
            SelectedRecord = ((OfflineMethodFileInfoDto)SelectedMethod)?
                .Records.FirstOrDefault(item => item.Name == SelectedRecord.Name);
        }

        // The file-association query runs only on the first refresh, and the flag keeps it from
        // running again.
        if (!_isResultsFileAssociationFoundInitialized)
        {
            IsResultsFileAssociationFound = await Mediator.Send(new GetCanOpenResultsExternally()).ConfigureAwait(true);
            _isResultsFileAssociationFoundInitialized = true;
        }

        // Previews are refreshed only after the selections are final, so they follow the resolved
        // record.
        UpdatePreviewImages();
    }

    /// <summary>
    /// Asynchronously refreshes details of the method with specified identifier.
    /// </summary>
    /// <param name="methodId">
    /// Identifier of the method that will be refreshed.
    /// </param>
    /// <param name="queryRecordSizes">
    /// A value indicating whether is the detailed data from the file system queried.
    /// </param>
    protected override async Task RefreshMethodListItemAsync(string methodId, bool queryRecordSizes)
    {
        // Captured before the item refresh so that its name can be matched against the re-fetched
        // records afterwards.
        var selectedRecord = SelectedRecord;

        await base.RefreshMethodListItemAsync(methodId, queryRecordSizes).ConfigureAwait(true);

        // Records are re-fetched, so re-resolve SelectedRecord by name to keep the two in sync.
        if (SelectedMethod is not null && selectedRecord is not null)
        {
            SelectedRecord = ((OfflineMethodFileInfoDto)SelectedMethod)?.Records.FirstOrDefault(item => item.Name == selectedRecord.Name);
        }

        UpdatePreviewImages();
    }

    /// <summary>
    /// The base refresh uses this to fetch one method's info in the current 2D/3D mode, optionally
    /// with record sizes.
    /// </summary>
    protected override async Task<FileInfoDto> GetMethodInfo(string methodId, bool queryRecordSizes)
    {
        var result =
            await Mediator.Send(new GetOfflineMethodFileInfo(methodId, IsIn3dMode, queryRecordSizes, true))
                .ConfigureAwait(true);

        return result;
    }

    /// <summary>
    /// Changes the distance to measuring plane of the selected method/result.
    /// </summary>
    protected override async Task ChangeDistanceToMeasuringPlaneAsync(PlaneOffsetTypeDto planeOffsetType)
    {
        if (SelectedMethod is null)
        {
            throw new InvalidOperationException("Method must be selected to change distance to measuring plane.");
        }

        // Only full records carry the distance data. Legacy records and a missing record are both
        // rejected here.
        if (SelectedRecord is not MethodRecordInfoDto recordInfo)
        {
            throw new InvalidOperationException("Record must be selected to change distance to measuring plane.");
        }

        // The record computes the distance from its stored distance or from the specimen
        // dimensions. A null result means the record has neither.
        var distance = recordInfo.GetDistanceToMeasuringPlane();

        if (distance is null)
        {
            throw new NullReferenceException("Distance to measuring plane or specimen thickness/diameter must be defined in 2D.");
        }

        // The dialog is seeded with the current distance, unit and offset type. The base overload
        // shows it and applies the change for the named method and record.
        var vm = new ChangeDistanceDialogViewModel(distance.Value, recordInfo.UnitName, planeOffsetType);

        await ChangeDistanceToMeasuringPlaneAsync(SelectedMethod.Name, recordInfo.Name, vm).ConfigureAwait(true);
    }

    private void OnCreateMethod2D(bool isStandardCalibration)
    {
        if (IsIn3dMode)
        {
            throw new InvalidOperationException("Logic error - overview is in 3D mode.");
        }

        // The wizard starts with empty names and both flags false. Only the calibration choice
        // varies between the two 2D commands.
        var navigationParameters = NavigationPropertyNames.CreateCalibrationWizardParameters(string.Empty, string.Empty,
            false, false, isStandardCalibration);

        _regionManager.RequestNavigate("MainContent", MainContentNames.CreateOfflineMethod2dWizard, navigationParameters);
    }

    private void OnCreateMethod3D()
    {
        if (!IsIn3dMode)
        {
            throw new InvalidOperationException("Logic error - overview is in 2D mode.");
        }

        // The 3D wizard is opened without navigation parameters.
        _regionManager.RequestNavigate("MainContent", MainContentNames.CreateOfflineMethod3dWizard);
    }

    #endregion

    #region Common

    /// <summary>
    /// Migrates the offline record to the new version of MethodData file.
    /// </summary>
    /// <param name="methodName">Offline method name.</param>
    /// <param name="recordName">Offline record name.</param>
    /// <returns>
    /// <para>
    /// A <see cref="Task" /> representing the asynchronous operation that yields <c>true</c> if the record is successfully
    /// migrated or has been migrated already, <c>false</c> otherwise.
    /// </para>
    /// </returns>
    private async Task<bool> MigrateLegacyRecordAsync(string methodName, string recordName)
    {
        // Migration needs user consent. A negative answer returns false, and the callers then
        // abort the open.
        var result = await DialogService.ShowQuestion(Strings.OpenMethod, Strings.MigrateLegacyRecordQuestion)
            .ConfigureAwait(true);

        if (result.IsNegative()) return false;

        // A failure in the migration command propagates to the caller's WithLogger instead of
        // returning false.
        await Mediator.Send(new MigrateLegacyRecord(methodName, recordName, IsIn3dMode)).ConfigureAwait(true);
        return true;
    }

    #endregion

    #region Details panel

    /// <summary>
    /// Asynchronously changes the scale compensation factor of the specified test record.
    /// </summary>
    private async Task ChangeScaleCompensationFactorAsync(MethodRecordInfoDto recordInfo)
    {
        // The record comes from the command parameter, not from SelectedRecord. Only the method
        // name is taken from the current selection.
        if (SelectedMethod is null)
        {
            throw new InvalidOperationException("Method must be selected to change scale compensation factor.");
        }

        var vm = new ChangeScaleCompensationDialogViewModel(recordInfo.ScaleCompensationFactor, recordInfo.UnitName);
        var result = await DialogService.ShowCustomDialog(vm).ConfigureAwait(true);
        // A cancelled dialog leaves the file untouched.
        if (result.IsNegative()) return;

        var command = new ChangeOfflineScaleCompensationFactor(SelectedMethod.Name, recordInfo.Name, vm.ScaleCompensationFactor, IsIn3dMode);
        await Mediator.Send(command).ConfigureAwait(true);

        // Refreshing without record sizes reloads the method so the details panel shows the new
        // factor and SelectedRecord is matched again by name.
        await RefreshMethodListItemAsync(SelectedMethod.Name, false).ConfigureAwait(true);
    }

    /// <summary>
    /// Asynchronously changes the reference of the form of any comments or texts of interest to the professional which describes the method.
    /// </summary>
    private async Task ChangeMethodNotesAsync(MethodRecordInfoDto recordInfo)
    {
        if (SelectedMethod is null)
        {
            throw new InvalidOperationException("Method must be selected to change notes.");
        }

        // The dialog is prefilled with the record's current notes.
        var vm = new TextEditDialogViewModel
        {
            Title = Common.Resources.Strings.EditMethodNote,
            Hint = Common.Resources.Strings.Notes,
            Text = recordInfo.Notes
        };

        var result = await DialogService.ShowCustomDialog(vm).ConfigureAwait(true);
        if (result.IsNegative()) return;

        // The edited text is written to the file unchanged, including when it is empty.
        var command = new ChangeOfflineMethodNotesInFile(SelectedMethod.Name, recordInfo.Name, vm.Text, IsIn3dMode);
        await Mediator.Send(command).ConfigureAwait(true);

        // Reloading keeps the details panel and the selected record in sync with the saved notes.
        await RefreshMethodListItemAsync(SelectedMethod.Name, false).ConfigureAwait(true);
    }

    /// <summary>
    /// Gets the preview images if they are not already present.
    /// </summary>
    private async Task GetPreviewImagesAsync(MethodRecordInfoDto recordInfo)
    {
        // Selected record was changed, no longer valid.
        if (SelectedRecord is not null && !ReferenceEquals(SelectedRecord, recordInfo))
        {
            // Bails out before querying if another record was selected while this load waited in
            // the chain.
            return;
        }
        
        var query = new GetFirstImagesFromRecord(recordInfo, IsIn3dMode);
        
        // ConfigureAwait(false) lets the rest of this method run off the UI thread. This is why
        // the bitmaps are frozen before they are published.
        var result = await Mediator.Send(query).ConfigureAwait(false);

        // The query result is disposed when the method exits, after its images have been
        // converted.
        using var _ = result;

        // Selected record was changed, no longer valid.
        if (SelectedRecord is not null && !ReferenceEquals(SelectedRecord, recordInfo))
        {
            // A null selection still passes this check, which allows the latest-record fallback
            // preview of a method.
            return;
        }

        if (result is null)
        {
            PreviewImages = null;
            return;
        }

        // Images that are less than twice as wide as they are tall are rotated by 90 degrees. For
        // example, 100×300 gives 200 > 300, which is false, so it is rotated, while 300×100 gives
        // 600 > 100 and is kept as is.
        var previews = result
            .Select(item => item.Image.ToBitmapSource())
            .Select(item => item.Width * 2d > item.Height ? item : new TransformedBitmap(item, new RotateTransform(90d)))
            .ToArray();

        foreach (var preview in previews)
        {
            // Freezing makes the bitmaps readable from the UI thread even though they were created
            // on a pool thread.
            preview.Freeze();
        }

        PreviewImages = previews;
    }

    #endregion
    #endregion

    #region Private Fields

    private static readonly ILogger Log = LogManager.GetLogger(typeof(OfflineMethodsOverviewVm));
    private readonly ILicenseManager _licenseManager;
    private readonly IRegionManager _regionManager;

    /// <summary>
    /// Backing field for the record selection. It may hold a legacy record as well as a full
    /// record.
    /// </summary>
    private FileInfoDto? _selectedRecord;
    private MethodResultsInfoDto? _selectedResults;
    /// <summary>
    /// Guards the one-time file-association query in RefreshMethodListAsync.
    /// </summary>
    private bool _isResultsFileAssociationFoundInitialized;
    /// <summary>
    /// The tail of the preview-load chain. Each new load or clear is appended while this task is
    /// still running.
    /// </summary>
    private NotifyTask? _notifyTask;

    #endregion
}
