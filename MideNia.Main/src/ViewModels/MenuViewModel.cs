/*
 * Keeps the side menu and page header in step with navigation in the main content region. The
 * constructor asks the mediator whether an administrator is signed in and then builds a fixed list
 * of menu items, and UserChanged rebuilds that list when the sign-in state changes. Once
 * RegisterNavigationEvent has been called, each navigation selects the matching item and sets the
 * title, subtitle and 3D flag from the navigation context. Commands send sign-in, sign-out and
 * password change to their pages, and start the sync app or open the user guide as external
 * processes, showing a dialog if that fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Accounts.Queries;
using Privenex.Infrastructure;
using MideNia.Main.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Resources;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using Prism.Regions;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Strings = MideNia.Main.Resources.Strings;

namespace MideNia.Main.ViewModels
{
    public class MenuViewModel : INotifyPropertyChanged, IMenuViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(MenuViewModel));
        private const string SyncAppExe = "SyncApp.exe";
        /// <summary>
        /// Cast to the licensing Feature enum in the constructor. The sync command is enabled only
        /// when this feature is licensed and the executable exists.
        /// </summary>
        private const int SyncAppFeatureId = 16;

        /// <summary>
        /// Both paths are resolved once, against the application base directory, so they do not
        /// depend on the process's current directory.
        /// </summary>
        private static readonly string SyncAppPath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SyncAppExe);
        private static readonly string UserGuidePath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Docs", "user-guide", "index.html");

        private readonly IRegionManager _regionManager;
        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Starts as an empty sequence, so a navigation before the asynchronous build finishes
        /// selects no item. HomePageMenuItem and MethodsPageMenuItem still throw until then,
        /// because Single needs exactly one match.
        /// </summary>
        private IEnumerable<MenuItemViewModel> _menuItems = Enumerable.Empty<MenuItemViewModel>();
        private bool _isAdminLoggedIn;
        private MenuItemViewModel _selectedMenuItem;
        private string _selectedMenuTitle;
        private string _selectedMenuSubTitle;
        private bool _is3DMethodOpen;

        /// <summary>
        /// regionManager and dialogService are checked for null. licenseManager is only read here,
        /// so IsSyncAppAvailable is fixed for the lifetime of the instance.
        /// </summary>
        public MenuViewModel(
            IRegionManager regionManager,
            IMediator mediator,
            IDialogService dialogService,
            ILicenseManager licenseManager)
        {
            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            _mediator = mediator;
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            // The && short-circuits, so the licence is not queried when the executable is missing.
            IsSyncAppAvailable = File.Exists(SyncAppPath) &&
                                 licenseManager.IsFeatureAvailable((Feature)SyncAppFeatureId);

            // ObservesProperty makes Prism re-query CanExecute whenever IsAdminLoggedIn raises
            // PropertyChanged. As a result, sign-in is enabled only while signed out, and sign-out
            // and password change only while signed in.
            SignInCommand = new DelegateCommand(SignIn, () => !IsAdminLoggedIn)
                .ObservesProperty(() => IsAdminLoggedIn);
            SignOutCommand = new DelegateCommand(SignOut, () => IsAdminLoggedIn)
                .ObservesProperty(() => IsAdminLoggedIn);
            ChangeAdminPasswordCommand = new DelegateCommand(ChangeAdminPassword, () => IsAdminLoggedIn)
                .ObservesProperty(() => IsAdminLoggedIn);
            // No ObservesProperty is needed here, because IsSyncAppAvailable never changes after
            // construction.
            StartSyncAppCommand = new DelegateCommand(StartSyncApp, () => IsSyncAppAvailable);
            OpenUserGuideCommand = new DelegateCommand(OpenUserGuide);

            // The task is not awaited, so the constructor returns before any menu items exist.
            // NotifyTask holds the task's outcome, so an exception from the mediator is not thrown
            // to the code that creates this view model.
            _ = NotifyTask.Create(RecreateMenuItems);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The admin flag is set before the list is built because CreateDefaultMenuItems receives
        /// it. ConfigureAwait(true) resumes on the captured context, so both property setters raise
        /// their notifications there.
        /// </summary>
        private async Task RecreateMenuItems()
        {
            IsAdminLoggedIn = await _mediator.Send(new IsAdminLoggedIn()).ConfigureAwait(true);
            MenuItems = CreateDefaultMenuItems(_regionManager, IsAdminLoggedIn)
                .ToList();
        }

        /// <summary>
        /// This is an iterator, so each enumeration would construct new item objects. Callers
        /// materialise it with ToList, so SelectedMenuItem points at an element of MenuItems. The
        /// fourth argument is true for Home, Methods and About, follows isAdminLoggedIn for
        /// Calibrations, Settings and Device selection, and is false for all other entries. Every
        /// page that the navigation handler must recognise needs an entry here, because items are
        /// matched by content name.
        /// </summary>
        private static IEnumerable<MenuItemViewModel> CreateDefaultMenuItems(IRegionManager regionManager, bool isAdminLoggedIn)
        {
            yield return new MenuItemViewModel(regionManager, MainContentNames.HomePage, Strings.Home, true, MaterialIcons.Home);
            yield return new MenuItemViewModel(regionManager, MainContentNames.MethodMainPage, Strings.Methods, true, MaterialIcons.Methods);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CreateMethod2dPage, Strings.CreateMethod, false, MaterialIcons.Methods);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CreateMethod3dPage, Strings.CreateMethod, false, MaterialIcons.Methods);
            yield return new MenuItemViewModel(regionManager, MainContentNames.AddRecordPage, Common.Resources.Strings.AddRecord, false, MaterialIcons.Methods);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CalibrationMainPage, Strings.Calibrations, isAdminLoggedIn, MaterialIcons.Calibrations);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CreateNewOrModify2dCalibPage, Strings.CreateModifyCalibration, false, MaterialIcons.Calibrations);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CreateNewOrModify3dCalibPage, Strings.CreateModifyCalibration, false, MaterialIcons.Calibrations);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CameraModelWizard, Strings.CameraModelCalibration, false, MaterialIcons.CameraModels);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CameraModelFromImageFilesWizard, Strings.CameraModelCalibration, false, MaterialIcons.CameraModels);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CameraModelFromParametersWizard, Strings.CameraModelCalibration, false, MaterialIcons.CameraModels);
            yield return new MenuItemViewModel(regionManager, MainContentNames.SettingsPage, Strings.Settings, isAdminLoggedIn, MaterialIcons.Settings);
            yield return new MenuItemViewModel(regionManager, MainContentNames.DeviceSelectionPage, Strings.DeviceSelection, isAdminLoggedIn, MaterialIcons.DeviceSelection);
            yield return new MenuItemViewModel(regionManager, MainContentNames.MeasurementPage, Strings.Measurement, false, MaterialIcons.Methods);
            yield return new MenuItemViewModel(regionManager, MainContentNames.AboutPage, Strings.About, true, MaterialIcons.About);
            yield return new MenuItemViewModel(regionManager, MainContentNames.SignInPage, Common.Resources.Strings.SignIn, false, MaterialIcons.SignIn);
            yield return new MenuItemViewModel(regionManager, MainContentNames.SignOutPage, Common.Resources.Strings.SignOut, false, MaterialIcons.SignOut);
            yield return new MenuItemViewModel(regionManager, MainContentNames.ChangeAdminPasswordPage, Common.Resources.Strings.ChangeAdminPassword, false, MaterialIcons.ChangePassword);
            // The post-processing entries have no title of their own. On these pages the header is
            // filled from the navigation context instead.
            yield return new MenuItemViewModel(regionManager, MainContentNames.PostProcessEntryPage, "", false, MaterialIcons.PostProcess);
            yield return new MenuItemViewModel(regionManager, MainContentNames.PostProcessEvaluationPage, "", false, MaterialIcons.PostProcess);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CreateOfflineMethod2dWizard, Strings.Create2DOfflineMethod, false, MaterialIcons.Methods);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CreateOfflineMethod3dWizard, Strings.Create3DOfflineMethod, false, MaterialIcons.Methods);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CalibrationBarCheckPage, Strings.CalibrationBarCheck, false, MaterialIcons.Methods);
            yield return new MenuItemViewModel(regionManager, MainContentNames.CylinderDetectionPage, Strings.CylinderDetection, false, MaterialIcons.Methods);
            yield return new MenuItemViewModel(regionManager, MainContentNames.DetailCameraAlignmentPage, Common.Resources.Strings.DetailCameraAlignment, false, MaterialIcons.Methods);
            yield return new MenuItemViewModel(regionManager, MainContentNames.ModifyOffline3dCalibrationWizard, Strings.ModifyOfflineCalibration, false, MaterialIcons.Calibrations);
            yield return new MenuItemViewModel(regionManager, MainContentNames.ModifyOffline3dCoordinateSystemPage, Strings.ModifyOfflineCalibration, false, MaterialIcons.Calibration3dGrid);
            yield return new MenuItemViewModel(regionManager, MainContentNames.DynamicRecorderPage, Strings.DynamicRecorderPage, false, MaterialIcons.Recorder);
            yield return new MenuItemViewModel(regionManager, MainContentNames.HighSpeedRecorderPage, Strings.HighSpeedRecorderPage, false, MaterialIcons.Recorder);
        }

        public IEnumerable<MenuItemViewModel> MenuItems
        {
            get => _menuItems;
            private set
            {
                // For a freshly built list, Equals compares references, so every rebuild counts as
                // a change.
                if (Equals(_menuItems, value))
                {
                    return;
                }

                _menuItems = value;
                // These two lookups are derived from MenuItems, so bindings to them are refreshed
                // along with the list.
                this.OnPropertyChanged(nameof(HomePageMenuItem));
                this.OnPropertyChanged(nameof(MethodsPageMenuItem));
                this.OnPropertyChanged(nameof(MenuItems));
            }
        }

        public bool IsAdminLoggedIn
        {
            get => _isAdminLoggedIn;
            private set
            {
                if (_isAdminLoggedIn == value)
                {
                    return;
                }

                _isAdminLoggedIn = value;
                this.OnPropertyChanged(nameof(IsAdminLoggedIn));
            }
        }

        public DelegateCommand SignInCommand { get; }
        public DelegateCommand SignOutCommand { get; }
        public DelegateCommand ChangeAdminPasswordCommand { get; }
        public DelegateCommand StartSyncAppCommand { get; }
        public DelegateCommand OpenUserGuideCommand { get; }
        public bool IsSyncAppAvailable { get; }

        /// <summary>
        /// Each of these content names appears exactly once in CreateDefaultMenuItems, so after the
        /// list is built each lookup returns that single item.
        /// </summary>
        public MenuItemViewModel HomePageMenuItem => MenuItems.Single(item => item.ContentName == MainContentNames.HomePage);
        public MenuItemViewModel MethodsPageMenuItem => MenuItems.Single(item => item.ContentName == MainContentNames.MethodMainPage);

        /// <summary>
        /// The null-conditional makes every page flag false when no item is selected, for example
        /// after navigating to a page with no menu entry.
        /// </summary>
        private bool IsMeasurementPageActive => SelectedMenuItem?.ContentName == MainContentNames.MeasurementPage;
        private bool IsPpEntryPageActive => SelectedMenuItem?.ContentName == MainContentNames.PostProcessEntryPage;
        private bool IsPpEvaluationPageActive => SelectedMenuItem?.ContentName == MainContentNames.PostProcessEvaluationPage;
        private bool IsDynamicRecordingActive => SelectedMenuItem?.ContentName == MainContentNames.DynamicRecorderPage;
        private bool IsHighSpeedRecordingActive => SelectedMenuItem?.ContentName == MainContentNames.HighSpeedRecorderPage;
        /// <summary>
        /// True on the 3D method-creation page and on the 3D calibration create/modify page. At the
        /// end of a default navigation this value becomes Is3DMethodOpen.
        /// </summary>
        private bool Is3dWizardPageActive =>
            SelectedMenuItem?.ContentName == MainContentNames.CreateMethod3dPage ||
            SelectedMenuItem?.ContentName == MainContentNames.CreateNewOrModify3dCalibPage;

        public MenuItemViewModel SelectedMenuItem
        {
            get => _selectedMenuItem;
            private set
            {
                if (Equals(_selectedMenuItem, value))
                {
                    return;
                }

                _selectedMenuItem = value;
                // The page flags are derived from the selected item, so their notifications are
                // raised together with the item's own.
                this.OnPropertyChanged(nameof(IsMeasurementPageActive));
                this.OnPropertyChanged(nameof(IsPpEntryPageActive));
                this.OnPropertyChanged(nameof(IsPpEvaluationPageActive));
                this.OnPropertyChanged(nameof(IsDynamicRecordingActive));
                this.OnPropertyChanged(nameof(IsHighSpeedRecordingActive));
                this.OnPropertyChanged(nameof(Is3dWizardPageActive));
                this.OnPropertyChanged(nameof(SelectedMenuItem));
            }
        }

        public string SelectedMenuTitle
        {
            get => _selectedMenuTitle;
            private set
            {
                // Ordinal comparison means only an exact change of text notifies. Two nulls count
                // as equal.
                if (string.Equals(_selectedMenuTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedMenuTitle = value;
                this.OnPropertyChanged(nameof(SelectedMenuTitle));
            }
        }

        public string SelectedMenuSubTitle
        {
            get => _selectedMenuSubTitle;
            private set
            {
                if (string.Equals(_selectedMenuSubTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedMenuSubTitle = value;
                this.OnPropertyChanged(nameof(SelectedMenuSubTitle));
            }
        }

        public bool Is3DMethodOpen
        {
            get => _is3DMethodOpen;
            private set
            {
                if (_is3DMethodOpen == value)
                {
                    return;
                }

                _is3DMethodOpen = value;
                this.OnPropertyChanged(nameof(Is3DMethodOpen));
            }
        }

        /// <summary>
        /// Must run after the "MainContent" region exists, since the handler is attached to that
        /// region's navigation service. The weak subscription keeps the service from holding this
        /// view model alive. Each call adds one more subscription.
        /// </summary>
        public void RegisterNavigationEvent()
        {
            WeakEventManager<IRegionNavigationService, RegionNavigationEventArgs>.AddHandler(
                _regionManager.Regions["MainContent"].NavigationService,
                "Navigated",
                NavigationServiceOnNavigated);
        }

        private void NavigationServiceOnNavigated(
            object sender,
            RegionNavigationEventArgs regionNavigationEventArgs)
        {
            // The navigation Uri's original string is compared exactly with each item's content
            // name. For example, navigating to MainContentNames.HomePage selects the Home item. An
            // unlisted page selects null and falls through to the last branch with a null title.
            SelectedMenuItem = MenuItems.FirstOrDefault(item =>
                item.ContentName == regionNavigationEventArgs.Uri.OriginalString);

            // On the recorder pages the title stays the menu item's own, and the subtitle is the
            // method type name taken from the context.
            if (IsDynamicRecordingActive || IsHighSpeedRecordingActive)
            {
                var methodTypeName = regionNavigationEventArgs.NavigationContext.GetMethodId(
                    out var methodName, out _, out var is3DMethod);
                SelectedMenuTitle = SelectedMenuItem?.Title;
                SelectedMenuSubTitle = methodTypeName;
                Is3DMethodOpen = is3DMethod;
                return;
            }

            // On the measurement and post-processing pages both header lines come from the method:
            // its type name becomes the title and its name the subtitle. The 3D flag also comes
            // from the context.
            if (IsMeasurementPageActive || IsPpEntryPageActive || IsPpEvaluationPageActive)
            {
                var methodTypeName = regionNavigationEventArgs.NavigationContext.GetMethodId(
                    out var methodName, out _, out var is3DMethod);
                SelectedMenuTitle = methodTypeName;
                SelectedMenuSubTitle = methodName;
                Is3DMethodOpen = is3DMethod;
                return;
            }

            // On every other page the subtitle is the first non-null of the camera model id and
            // the calibration id, otherwise empty. For example, a calibration id with no camera
            // model id shows that calibration id. The 3D flag comes from the page rather than the
            // context.
            var cameraModelId = regionNavigationEventArgs.NavigationContext.GetCameraModelId();
            var calibrationId = regionNavigationEventArgs.NavigationContext.GetCalibrationId();
            SelectedMenuTitle = SelectedMenuItem?.Title;
            SelectedMenuSubTitle = cameraModelId ?? calibrationId ?? string.Empty;
            Is3DMethodOpen = Is3dWizardPageActive;
        }

        /// <summary>
        /// The command's CanExecute already blocks this while signed in; the guard covers direct
        /// calls to Execute. Only navigation happens here, and the admin state changes later
        /// through UserChanged.
        /// </summary>
        private void SignIn()
        {
            if (IsAdminLoggedIn)
            {
                throw new InvalidOperationException("Admin is already logged in.");
            }

            _regionManager.RequestNavigate(RegionNames.MainContent, MainContentNames.SignInPage);
        }

        private void SignOut()
        {
            if (!IsAdminLoggedIn)
            {
                throw new InvalidOperationException("Cannot sign out when admin is not logged in.");
            }

            _regionManager.RequestNavigate(RegionNames.MainContent, MainContentNames.SignOutPage);
        }

        private void ChangeAdminPassword()
        {
            if (!IsAdminLoggedIn)
            {
                throw new InvalidOperationException("Cannot change admin password when admin is not logged in.");
            }

            _regionManager.RequestNavigate(RegionNames.MainContent, MainContentNames.ChangeAdminPasswordPage);
        }

        /// <summary>
        /// The sync app starts with the application base directory as its working directory instead
        /// of inheriting this process's current one. Failures are logged and shown in a dialog, not
        /// rethrown, so the command does not throw to the UI.
        /// </summary>
        private void StartSyncApp()
        {
            try
            {
                Process.Start(new ProcessStartInfo(SyncAppPath)
                {
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                });
            }
            catch (Exception ex)
            {
                Log.Error("Start of SyncApp.exe failed.", ex);
                _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Strings.SyncAppStartFailed);
            }
        }

        private void OpenUserGuide()
        {
            try
            {
                // UseShellExecute is needed to open an .html document with its associated program;
                // without it, Process.Start would try to run the file as an executable.
                Process.Start(new ProcessStartInfo(UserGuidePath)
                {
                    UseShellExecute = true,
                });
            }
            catch (Exception ex)
            {
                Log.Error($"Opening of user guide {UserGuidePath} failed.", ex);
                _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Strings.UserGuideOpenFailed);
            }
        }

        /// <summary>
        /// The flag is set before the rebuild because the rebuild reads IsAdminLoggedIn for the
        /// admin-only entries. The flag's change notification also makes the sign-in, sign-out and
        /// password commands re-evaluate. For example, going from false to true makes Calibrations,
        /// Settings and Device selection get true as their fourth argument.
        /// </summary>
        public void UserChanged(bool isAdminLoggedIn)
        {
            IsAdminLoggedIn = isAdminLoggedIn;

            MenuItems = CreateDefaultMenuItems(_regionManager, IsAdminLoggedIn)
                .ToList();
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread, with no dispatching to the UI thread.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
