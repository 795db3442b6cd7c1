/*
 * Lists realtime measurement methods for the current 2D or 3D mode and lets the user create, open
 * or annotate them. Mode-specific requests go through MediatR, opening goes through the workflow
 * manager, and creation navigates the "MainContent" region. The overrides reload the list while
 * keeping a sensible selection, fetch one method's info and start the dialog for changing the
 * measuring-plane distance. Distance and specimen values only apply when the selected item is a
 * MethodFileInfoDto.
 */
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Workflow;
using MideNia.MethodDefinition.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas;

namespace MideNia.MethodDefinition.ViewModels;

public class RealtimeMethodsOverviewVm : MethodsOverviewVm, IRealtimeMethodsOverviewVm
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(RealtimeMethodsOverviewVm));

    public RealtimeMethodsOverviewVm(IDialogService dialogService, IMediator mediator, IRegionManager regionManager, IUiWorkflowManager uiWorkflowManager)
        : base(dialogService, mediator, regionManager, uiWorkflowManager)
    {
        CreateMethodCommand = new DelegateCommand(() =>
        {
            // The create page is chosen by the current mode, so a 3D session never lands on the 2D
            // page.
            string createPageName = IsIn3dMode ? MainContentNames.CreateMethod3dPage : MainContentNames.CreateMethod2dPage;
            regionManager.RequestNavigate("MainContent", createPageName);
        });

        // Prism re-evaluates CanExecute whenever IsInputEnabled or SelectedMethod raises a change,
        // so the button greys out while an open is running or when nothing loadable is selected.
        OpenMethodCommand = new DelegateCommand(
            OpenSelectedMethod,
            () => CanOpenMethod && IsInputEnabled)
            .ObservesProperty(() => IsInputEnabled)
            .ObservesProperty(() => SelectedMethod);

        ChangeMethodNotesCommand = new DelegateCommand<RealtimeMethodFileInfoDto>((info) =>
        {
            // The task is not awaited, and WithLogger receives the logger and dialog service for
            // any failure.
            ChangeMethodNotesAsync(info).WithLogger(Log, DialogService);
        });
    }

    public override FileInfoDto? SelectedMethod => base.SelectedMethod;

    public override bool IsAdminLoggedIn => base.IsAdminLoggedIn;

    public ICommand CreateMethodCommand { get; }
    public ICommand OpenMethodCommand { get; }

    /// <summary>
    /// CanBeLoaded is false for methods listed despite missing cameras, so those are shown but
    /// cannot be opened.
    /// </summary>
    private bool CanOpenMethod => SelectedMethod != null && SelectedMethod.CanBeLoaded;

    public DelegateCommand<RealtimeMethodFileInfoDto> ChangeMethodNotesCommand { get; }

    private void OpenSelectedMethod()
    {
        OpenSelectedMethodAsync().WithLogger(Log, DialogService, Strings.OpenMethodFailed);
    }

    private async Task OpenSelectedMethodAsync()
    {
        // These guards repeat the CanExecute conditions because SelectedMethod may have changed
        // since the command was enabled.
        if (SelectedMethod == null)
            throw new InvalidOperationException("Method must be selected.");
        if (!SelectedMethod.CanBeLoaded)
            throw new InvalidOperationException("Method cannot be loaded.");

        // The callback sets IsInputEnabled to the inverse of the disabled flag, which also
        // disables OpenMethodCommand for the duration of the open.
        using (UiEnabler.CreateWaitCursor(disabled => IsInputEnabled = !disabled))
        {
            await UiWorkflowManager.OpenMethodAsync(SelectedMethod.Name, IsIn3dMode)
                                   .ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Any selection that is not a MethodFileInfoDto, or null, yields false here and in the next
    /// two properties.
    /// </summary>
    public override bool CanSeeSpecimenThickness => (SelectedMethod as MethodFileInfoDto)?.SpecimenThickness != null;

    public override bool CanSeeSpecimenDiameter => (SelectedMethod as MethodFileInfoDto)?.SpecimenDiameter != null;

    public override bool CanSeeDistanceToMeasuringPlane => (SelectedMethod as MethodFileInfoDto)?.DistanceToMeasuringPlane != null;

    public override bool CanChangePlaneOffset => IsAdminLoggedIn && SelectedMethod is MethodFileInfoDto;

    protected override async Task RefreshMethodListAsync(string? methodId)
    {
        // The previous selection is kept so that its name can be matched against the reloaded
        // list.
        var oldSelectedMethod = SelectedMethod;
        MethodList.Clear();

        using (DialogService.ShowProgressDialog(Strings.LoadingMethods, isIndeterminate: true))
        {
            // Camera status is queried so that methods with missing cameras still appear; CanBeLoaded
            // then keeps them from being opened.
            GetAllRealtimeMethodInfos command = IsIn3dMode
                ? new GetAllRealtimeMethodInfos3D(queryCameraStatus: true)
                : new GetAllRealtimeMethodInfos2D(queryCameraStatus: true);
            var infos = await Mediator.Send(command).ConfigureAwait(true);
            MethodList.AddRange(infos);
        }

        // Selection priority is the requested methodId, then the previous method's name, then the
        // first item. For example, with the old selection "A" and a new list [B, C], the lookup
        // gives null and B is selected. An empty list leaves the selection null.
        if (methodId != null && MethodList.Any(item => item.Name == methodId))
            SelectedMethod = MethodList.First(item => item.Name == methodId);
        else if (oldSelectedMethod != null)
        {
            SelectedMethod = MethodList.FirstOrDefault(item => item.Name == oldSelectedMethod.Name);
        }

        // If the method is still not selected, select the first one
        if (SelectedMethod == null)
            SelectedMethod = MethodList.FirstOrDefault();
    }

    protected override async Task<FileInfoDto> GetMethodInfo(string methodId, bool queryRecordSizes)
    {
        // The query type follows the current mode.
        GetRealtimeMethodFileInfo query = IsIn3dMode
            ? new GetRealtimeMethodFileInfo3D(methodId)
            : new GetRealtimeMethodFileInfo2D(methodId);

        return await Mediator.Send(query).ConfigureAwait(true);
    }

    protected override async Task ChangeDistanceToMeasuringPlaneAsync(PlaneOffsetTypeDto planeOffsetType)
    {
        if (SelectedMethod is not MethodFileInfoDto dto)
            throw new InvalidOperationException("Selected method must be a MethodFileInfoDto.");
        // The current distance comes from the DTO and seeds the dialog along with the unit and
        // offset type. Without a value, no dialog is shown.
        decimal? distance = dto.GetDistanceToMeasuringPlane();
        if (!distance.HasValue)
            throw new NullReferenceException("Distance to measuring plane or specimen thickness/diameter must be defined in 2D.");
        var vm = new ChangeDistanceDialogViewModel(distance.Value, dto.UnitName, planeOffsetType);
        await ChangeDistanceToMeasuringPlaneAsync(dto.Name!, null, vm)
                .ConfigureAwait(true);
    }

    private async Task ChangeMethodNotesAsync(RealtimeMethodFileInfoDto methodInfo)
    {
        if (SelectedMethod == null)
            throw new InvalidOperationException("Method must be selected to change notes.");
        // The dialog starts from the passed item's notes, but the change is written for
        // SelectedMethod's name.
        var vm = new TextEditDialogViewModel
        {
            Title = MideNia.Common.Resources.Strings.EditMethodNote,
            Hint = MideNia.Common.Resources.Strings.Notes,
            Text = methodInfo.Notes
        };
        // A negative dialog result cancels the edit, so nothing is sent.
        if ((await DialogService.ShowCustomDialog(vm).ConfigureAwait(true)).IsNegative())
            return;
        var cmd = new ChangeMethodNotesInFile(SelectedMethod.Name, vm.Text, IsIn3dMode);
        await Mediator.Send(cmd).ConfigureAwait(true);
        // Only this one item is refreshed rather than the whole list, so the selection and scroll
        // position are left alone.
        await RefreshMethodListItemAsync(SelectedMethod.Name, false).ConfigureAwait(true);
    }
}
