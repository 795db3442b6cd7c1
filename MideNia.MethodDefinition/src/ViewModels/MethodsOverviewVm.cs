/*
 * Two abstract view-model bases for defining measurement methods. MethodsOverviewVm keeps an
 * observable list of method file infos and a selected entry, and leaves the list loading,
 * single-item fetch and plane-offset editing to subclasses through abstract members. Its three
 * plane-offset commands all funnel into the abstract ChangeDistanceToMeasuringPlaneAsync with a
 * different PlaneOffsetTypeDto. The protected overload shows a dialog, sends a mediator command,
 * then re-fetches just that list entry, which also reselects it. MethodWizardPageVm finishes a
 * stepper wizard by building a CreateMethodCommand from the description and camera-setup steps in
 * the shared data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using MideNia.Common.Workflow;
using MideNia.MethodDefinition.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using MideNia.MethodDefinition.ViewModels.Steps;

namespace MideNia.MethodDefinition.ViewModels;

public abstract class MethodsOverviewVm:IMethodTabVm, INotifyPropertyChanged
{
    private static readonly ILogger Log = LogManager.GetLogger( typeof( MethodsOverviewVm ) );

    private bool isIn3dMode;

    protected MethodsOverviewVm(IDialogService dialogService,
                                IMediator mediator,
                                IRegionManager regionManager, IUiWorkflowManager uiWorkflowManager )
    {
        // The injected services are null-checked here, but regionManager is neither checked nor
        // stored; it is only captured by the calibration command's lambda.
        DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        Mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        UiWorkflowManager = uiWorkflowManager ?? throw new ArgumentNullException( nameof( uiWorkflowManager ) );

        // The command parameter is ignored; only the offset type differs between the three
        // commands. The returned task is not awaited but handed to WithLogger with Log and
        // DialogService. ObservesCanExecute re-queries CanChangePlaneOffset whenever that property
        // is raised, which the SelectedMethod setter does.
        ChangeDistanceToMeasuringPlaneCommand = new DelegateCommand<MethodFileInfoDto>( info =>
        {
            ChangeDistanceToMeasuringPlaneAsync( PlaneOffsetTypeDto.DistanceToMeasuringPlane  )
                .WithLogger( Log , DialogService );
        }).ObservesCanExecute( () => CanChangePlaneOffset );
        
        ChangeSpecimenThicknessCommand = new DelegateCommand<MethodFileInfoDto>( info =>
        {
            ChangeDistanceToMeasuringPlaneAsync( PlaneOffsetTypeDto.FlatSpecimenThickness  )
                .WithLogger( Log , DialogService );
        }).ObservesCanExecute( () => CanChangePlaneOffset );
        
        ChangeSpecimenDiameterCommand = new DelegateCommand<MethodFileInfoDto>( info =>
        {
            ChangeDistanceToMeasuringPlaneAsync( PlaneOffsetTypeDto.RoundSpecimenDiameter  )
                .WithLogger( Log , DialogService );
        }).ObservesCanExecute( () => CanChangePlaneOffset );
        
        // The method parameter is dereferenced without a check, so the view must bind a non-null
        // MethodFileInfoDto. The can-execute check reads IsAdminLoggedIn and is re-evaluated when
        // it changes.
        GoToCalibrationCommand = new DelegateCommand<MethodFileInfoDto>( method =>
                                                                         {
                                                                             // IsIn3dMode is read when the command runs, not when
                                                                             // it is created, so the current mode goes into the
                                                                             // calibration parameters.
                                                                             var parameters = NavigationPropertyNames.CreateCalibrationParameters(method.CalibrationName , IsIn3dMode );
                                                                             regionManager.RequestNavigate( "MainContent" , MainContentNames.CalibrationMainPage , parameters );
                                                                         }
                                                                       , info => IsAdminLoggedIn ).ObservesProperty( () => IsAdminLoggedIn );
        // Starts empty; the subclass's RefreshMethodListAsync is what fills it.
        MethodList = new ObservableCollection<FileInfoDto>();
    }


    /// <summary>
    /// DialogService
    /// </summary>
    protected IDialogService DialogService { get; }

    /// <summary>
    /// Mediator
    /// </summary>
    protected IMediator Mediator { get; }

    /// <summary>
    /// UiWorkflowManager
    /// </summary>
    protected IUiWorkflowManager UiWorkflowManager { get; }

    public bool IsIn3dMode
    {
        get => isIn3dMode;
        set
        {
            // Returning on an equal value keeps bindings from being notified for a no-op set.
            if( isIn3dMode == value )
            {
                return;
            }

            isIn3dMode = value;
            RaisePropertyChanged( nameof( IsIn3dMode ) );
        }
    }

    public abstract bool CanSeeSpecimenThickness { get; }
    public abstract bool CanSeeSpecimenDiameter { get; }
    public abstract bool CanSeeDistanceToMeasuringPlane { get; }
    public abstract bool CanChangePlaneOffset { get; }
    private FileInfoDto selectedMethod;
    public virtual FileInfoDto SelectedMethod
    {
        get => selectedMethod;
        set
        {
            // The static Equals also covers null: clearing an already null selection raises
            // nothing.
            if( Equals( selectedMethod , value ) )
                return;
            selectedMethod = value;
            // The four abstract flags are announced on every selection change so bindings and the
            // plane-offset commands' ObservesCanExecute re-read them.
            RaisePropertyChanged( nameof( CanSeeSpecimenThickness ) );
            RaisePropertyChanged( nameof( CanSeeSpecimenDiameter ) );
            RaisePropertyChanged( nameof( CanSeeDistanceToMeasuringPlane ) );
            RaisePropertyChanged( nameof( CanChangePlaneOffset ) );
            RaisePropertyChanged( nameof( SelectedMethod ) );
        }
    }

    protected abstract Task RefreshMethodListAsync( string? methodId );
    protected abstract Task<FileInfoDto> GetMethodInfo( string methodId , bool queryRecordSizes );
    protected abstract Task ChangeDistanceToMeasuringPlaneAsync( PlaneOffsetTypeDto planeOffsetType );

    public DelegateCommand<MethodFileInfoDto> ChangeDistanceToMeasuringPlaneCommand { get; }
    public DelegateCommand<MethodFileInfoDto> ChangeSpecimenThicknessCommand { get; }
    public DelegateCommand<MethodFileInfoDto> ChangeSpecimenDiameterCommand { get; }
    public ICommand GoToCalibrationCommand { get; }
    public ObservableCollection<FileInfoDto> MethodList { get; }

    private bool isInputEnabled = true;
    protected bool IsInputEnabled
    {
        get => isInputEnabled;
        set
        {
            if( isInputEnabled == value )
                return;
            isInputEnabled = value;
            RaisePropertyChanged( nameof( IsInputEnabled ) );
        }
    }


    private bool isAdminLoggedIn;
    public virtual bool IsAdminLoggedIn
    {
        get => isAdminLoggedIn;
        set
        {
            if( isAdminLoggedIn == value )
                return;
            isAdminLoggedIn = value;
            RaisePropertyChanged( nameof( IsAdminLoggedIn ) );
        }
    }

    /// <summary>
    /// Fire-and-forget wrapper that passes the localized failure text along with the log and dialog
    /// service; a null methodId is forwarded unchanged to the subclass.
    /// </summary>
    public void RefreshMethodList( string? methodId = null )
    {
        RefreshMethodListAsync( methodId ).WithLogger( Log , DialogService , Strings.GetAvailableMethodsFailed );
    }

    public void RefreshSelectedMethodListItem( bool queryRecordSizes )
    {
        // With no selection there is nothing to refresh, so this is a silent no-op.
        if( SelectedMethod == null )
        {
            return;
        }

        // The entry's Name serves as the method id, matching how RefreshMethodListItemAsync looks
        // entries up.
        RefreshMethodListItem( SelectedMethod.Name , queryRecordSizes );
    }

    public void RefreshMethodListItem( string? methodId , bool queryRecordSizes )
    {
        RefreshMethodListItemAsync( methodId , queryRecordSizes ).WithLogger( Log , DialogService );
    }


    /// <summary>
    /// Replaces one list entry in place rather than reloading the whole list, keeping the entry's
    /// position.
    /// </summary>
    protected virtual async Task RefreshMethodListItemAsync( string? methodId , bool queryRecordSizes )
    {
        if( methodId == null )
        {
            throw new ArgumentNullException( nameof( methodId ) );
        }

        // SingleOrDefault throws if two entries share the same Name; an unknown id simply returns
        // without changes.
        var item = MethodList.SingleOrDefault( item => item.Name == methodId );

        if( item == null )
        {
            return;
        }

        var index = MethodList.IndexOf( item );

        if( index < 0 )
        {
            return;
        }

        FileInfoDto info;
        // The wait cursor covers only the fetch; its enabled-state callback ignores the value it
        // is given.
        using( UiEnabler.CreateWaitCursor( isEnabled => { } ) )
        {
            // ConfigureAwait(true) resumes on the captured context, so the collection update below
            // happens there.
            info = await GetMethodInfo( methodId , queryRecordSizes ).ConfigureAwait( true );
        }

        // Example: list [A, B, C], refreshing "B" gives index 1, so B is replaced by the fetched
        // info. The fetched object is then also made the selection, which raises the selection
        // notifications if it differs from the old one.
        MethodList[index] = info;
        SelectedMethod = info;
    }

    /// <summary>
    /// Helper for subclass implementations of the abstract overload: the caller supplies a prepared
    /// dialog view model, and its entered distance and offset type are sent on.
    /// </summary>
    protected async Task ChangeDistanceToMeasuringPlaneAsync( string methodId , string recordId , ChangeDistanceDialogViewModel vm )
    {
        var result = await DialogService.ShowCustomDialog(vm, null)
            .ConfigureAwait( true );

        // A non-affirmative result such as a cancel leaves everything unchanged.
        if( result.IsAffirmative() )
        {
            // The mediator result is a bool; IsIn3dMode is passed so the change is applied for the
            // current mode.
            var successful = await Mediator.Send( new ChangeDistanceToMeasuringPlane(methodId, recordId, IsIn3dMode, vm.DistanceToMeasuringPlane, vm.PlaneOffsetType) )
                .ConfigureAwait( true );

            // On failure only an error dialog is shown and the list is not refreshed.
            if( !successful )
            {
                await DialogService.ShowInfo( Privenex.WpfUtils.Resources.Strings.Error, MideNia.Common.Resources.Strings.ChangeDistanceMapsProbeOutsideOfImageError, null )
                    .ConfigureAwait( true );
            }
            else
            {
                // The refresh passes queryRecordSizes as false.
                await RefreshMethodListItemAsync( methodId , false )
                    .ConfigureAwait( true );
            }
        }
    }
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged for the given name; every setter in this class routes through here.
    /// </summary>
    protected void RaisePropertyChanged( string propertyName )
    {
        PropertyChanged?.Invoke( this , new PropertyChangedEventArgs( propertyName ) );
    }
}

public abstract class MethodWizardPageVm<T>:StepperWizardViewModel<T> where T : class, IMethodWizardData, new()
{
    protected MethodWizardPageVm( IMediator                       mediator
                                , IDialogService                  dialogService
                                , IApiCommandAvailabilityService  apiCommandAvailabilityService
                                , IEnumerable<WizardStepInfo>     steps
                                , StepperWizardSharedDataLocator? dataLocator
                                , IUiWorkflowManager              uiWorkflowManager ) : base( mediator , dialogService , apiCommandAvailabilityService , steps , dataLocator )
    {
        UiWorkflowManager = uiWorkflowManager ?? throw new ArgumentNullException( nameof( uiWorkflowManager ) );
    }


    /// <summary>
    /// UiWorkflowManager
    /// </summary>
    protected IUiWorkflowManager UiWorkflowManager { get; }

    /// <summary>
    /// Both shared steps must exist. Their checks sit outside the try, so an ArgumentNullException
    /// here propagates instead of being shown as a create-method failure.
    /// </summary>
    protected override async Task<bool> OnTryFinishAsync()
    {
        if( SharedData.DescriptionStep == null )
        {
            throw new ArgumentNullException( nameof(SharedData.DescriptionStep) );
        }

        if( SharedData.CameraSetupStep == null )
        {
            throw new ArgumentNullException( nameof(SharedData.CameraSetupStep) );
        }


        try
        {
            var config      = SharedData.DescriptionStep.CreateDto();
            var camSetup    = SharedData.CameraSetupStep.CreateDto();
            var createCmd   = new CreateMethodCommand( config , camSetup );
            await Mediator.Send( createCmd ).ConfigureAwait( true );
            // Set only after the create command completed without throwing.
            KeepCamerasOpenOnExit = true;
            return true;
        }
        catch( Exception e )
        {
            // Any exception from building the DTOs or from sending the command is shown with the
            // CreateMethodFailed text. False is returned so the wizard does not count as finished.
            await Log.DialogTaskExceptionAsync( e , DialogService , Strings.CreateMethodFailed )
                .ConfigureAwait( true );
            return false;
        }
    }
}
