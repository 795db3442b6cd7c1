/*
 * Shows the About page: the application version, license flags, licensed product rows and the last
 * lines of the shared log file. The constructor reads the entry assembly version, builds one row
 * per known product and creates four commands that are enabled only for an administrator.
 * OnNavigatedTo starts an async admin check, copies the license state into the properties and
 * rows, subscribes to row changes and reloads the log tail. OnNavigatedFrom writes the active rows
 * back to the license manager, but only in demo mode after a row's IsActive has changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privenex.Application.Requests.Accounts.Queries;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Main.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using PropertyChanged;
using Sentinel.Licensing;
using Utils.Common.Extensions;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using static System.Environment;

namespace MideNia.Main.ViewModels
{
    public class AboutViewModel : IAboutViewModel, INavigationAware, INotifyPropertyChanged
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(AboutViewModel));
        public const string RusExe = "RUS.exe";
        /// <summary>
        /// Number of trailing lines GetLogTail keeps; a file shorter than this is returned whole.
        /// </summary>
        private const int LogTailLength = 100;

        private readonly ILicenseManager _licenseManager;
        private readonly IDialogService _dialogService;
        private readonly IMediator _mediator;
        private string _haspId;
        private bool _isAcademicLicense;
        private bool _isEducationalLicense;
        private bool _isNotForResale;
        private bool _hasResearchModule;
        private bool _isDemoLicense;
        /// <summary>
        /// Set by the row handler when any IsActive flag changes; OnNavigatedFrom saves the
        /// selection only while this is true and then clears it.
        /// </summary>
        private bool _licenseProductSelectionChanged;
        private bool _isAdminLoggedIn;
        /// <summary>
        /// Starts empty rather than null so the view has text before the first navigation fills it.
        /// </summary>
        private string _logTail = string.Empty;

        public AboutViewModel(ILicenseManager licenseManager, IDialogService dialogService, IMediator mediator)
        {
            _licenseManager = licenseManager;
            _dialogService = dialogService;
            _mediator = mediator;
            // GetEntryAssembly can return null, for example when hosted from unmanaged code;
            // AppVersion then stays null. Only major.minor.build is shown, so 2.5.7.1234 becomes
            // 2.5.7.
            Assembly appAssembly = Assembly.GetEntryAssembly();
            if (appAssembly != null)
            {
                Version ver = appAssembly.GetName().Version;
                AppVersion = $"{ver.Major}.{ver.Minor}.{ver.Build}";
            }

            // One row per product the license manager knows; OnNavigatedTo later marks which of
            // them are active.
            LicensedProducts = _licenseManager.GetAllProducts().Select(p => new LicenseProductViewModel(p)).ToList();
            // Every command is enabled only for an administrator; ObservesProperty re-queries
            // CanExecute whenever IsAdminLoggedIn raises PropertyChanged, so the buttons follow
            // the async admin check.
            UpdateLicenseCommand = new DelegateCommand(OnUpdateLicense, () => IsAdminLoggedIn)
                .ObservesProperty(() => IsAdminLoggedIn);

            ShowLogCommand = new DelegateCommand(OnShowLog, () => IsAdminLoggedIn)
                .ObservesProperty(() => IsAdminLoggedIn);

            CopyTailToClipboardCommand = new DelegateCommand(OnCopyTailToClipboard, () => IsAdminLoggedIn)
                .ObservesProperty(() => IsAdminLoggedIn);

            // The command does not await the async handler; WithLogger receives the log and the
            // dialog service to deal with failures of this fire-and-forget task.
            OpenDataFolderCommand = new DelegateCommand(() => OnOpenDataFolderAsync().WithLogger(Log, _dialogService), () => IsAdminLoggedIn)
                .ObservesProperty(() => IsAdminLoggedIn);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string AppVersion { get; }

        public string HaspId
        {
            get => _haspId;
            set
            {
                // Ordinal comparison with an early return means assigning the same ID raises no
                // PropertyChanged; the bool setters below follow the same rule.
                if (string.Equals(_haspId, value, StringComparison.Ordinal))
                    return;

                _haspId = value;
                OnPropertyChanged();
            }
        }

        public bool IsAcademicLicense
        {
            get => _isAcademicLicense;
            set
            {
                if (_isAcademicLicense == value)
                    return;

                _isAcademicLicense = value;
                OnPropertyChanged();
            }
        }

        public bool IsEducationalLicense
        {
            get => _isEducationalLicense;
            set
            {
                if (_isEducationalLicense == value)
                    return;

                _isEducationalLicense = value;
                OnPropertyChanged();
            }
        }

        public bool IsNotForResale
        {
            get => _isNotForResale;
            set
            {
                if (_isNotForResale == value)
                    return;

                _isNotForResale = value;
                OnPropertyChanged();
            }
        }

        public bool HasResearchModule
        {
            get => _hasResearchModule;
            set
            {
                if (_hasResearchModule == value)
                    return;

                _hasResearchModule = value;
                OnPropertyChanged();
            }
        }

        public bool IsDemoLicense
        {
            get => _isDemoLicense;
            set
            {
                if (_isDemoLicense == value)
                    return;

                _isDemoLicense = value;
                OnPropertyChanged();
            }
        }

        public bool LicenseProductSelectionChanged
        {
            get => _licenseProductSelectionChanged;
            set
            {
                if (_licenseProductSelectionChanged == value)
                    return;

                _licenseProductSelectionChanged = value;
                OnPropertyChanged();
            }
        }

        public IReadOnlyList<LicenseProductViewModel> LicensedProducts { get; }

        public DelegateCommand UpdateLicenseCommand { get; }

        public DelegateCommand ShowLogCommand { get; }

        public DelegateCommand CopyTailToClipboardCommand { get; }

        public DelegateCommand OpenDataFolderCommand { get; }

        public bool IsAdminLoggedIn
        {
            get => _isAdminLoggedIn;
            // Only CheckCurrentUserAsync changes this, and each change re-evaluates the four
            // commands.
            private set
            {
                if (_isAdminLoggedIn == value)
                    return;

                _isAdminLoggedIn = value;
                OnPropertyChanged();
            }
        }

        public bool IsDebugBuild { get; }

        public bool IsDevelopmentVersion { get; } = false;

        public string LogTail
        {
            get => _logTail;
            private set
            {
                if (string.Equals(_logTail, value, StringComparison.Ordinal))
                    return;

                _logTail = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fixed location under the all-users application data folder; both OnShowLog and
        /// GetLogTail use it.
        /// </summary>
        private static string GetLogFilePath()
        {
            string dataFolderPath = Path.Combine(GetFolderPath(SpecialFolder.CommonApplicationData), "Privenex");
            return Path.Combine(dataFolderPath, "log.txt");
        }

        /// <summary>
        /// Reads the whole shared log file, allowing the logger to keep it open. Returns an empty
        /// string if the file is missing or cannot be read.
        /// </summary>
        private static string GetLogTail()
        {
            string logFilePath = GetLogFilePath();
            var readLines = new List<string>();
            try
            {
                // FileShare.ReadWrite | FileShare.Delete lets the open succeed while the logger
                // holds the file open for writing or deletes it.
                using (var stream = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        readLines.Add(line);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Error("Failed to read the log file.", ex);
                return string.Empty;
            }

            string[] lines = readLines.ToArray();

            // Keeps the last LogTailLength lines: with 250 lines the limit is 150, so indices 0 to
            // 149 are skipped and 150 to 249 are joined; with 40 lines the limit is -60 and
            // nothing is skipped.
            return string.Join(NewLine, lines.SkipWhile((item, id) => id < lines.Length - LogTailLength));
        }

        private void OnUpdateLicense()
        {
            // A failure to launch is logged and shown to the user as an error dialog instead of
            // being propagated.
            try
            {
                System.Diagnostics.Process.Start(RusExe);
            }
            catch (Exception ex)
            {
                Log.Error("Start RUS utility failed.", ex);

                _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Strings.LicenseUpdateUtilityFailed);
            }
        }

        private static void OnShowLog()
        {
            System.Diagnostics.Process.Start(GetLogFilePath());
        }

        private void OnCopyTailToClipboard()
        {
            // SetTextSafe reports failure through its return value; the failure is only logged,
            // not shown to the user.
            if (!ClipboardHelper.SetTextSafe(LogTail))
                Log.Error("Failed to copy the text to the Clipboard.");
        }

        private async Task OnOpenDataFolderAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, so the folder is opened on the
            // thread that ran the command.
            var dataFolderPath = await _mediator.Send(new GetApplicationDataFolder()).ConfigureAwait(true);
            System.Diagnostics.Process.Start(dataFolderPath);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Started without awaiting, so IsAdminLoggedIn changes later when the query returns;
            // unless it completes synchronously, the IsDemoLicense line below reads the value left
            // by the previous check, which is false on the first visit.
            CheckCurrentUserAsync().WithLogger(Log);

            HaspId = _licenseManager.HaspId;
            IsAcademicLicense = _licenseManager.IsAcademicLicense();
            IsEducationalLicense = _licenseManager.IsEducationalLicense();
            IsNotForResale = _licenseManager.IsNotForResaleLicense();
            // Demo mode counts as on only for an administrator with a demo license; it decides
            // which rows are visible and whether OnNavigatedFrom saves them.
            IsDemoLicense = IsAdminLoggedIn && _licenseManager.IsDemoLicense();

            var products = _licenseManager.GetSupportedProducts();
            HasResearchModule = products.Contains(LicensedProduct.LicenseResearch);
            foreach (LicenseProductViewModel product in LicensedProducts)
            {
                product.IsActive = products.Contains(product.LicensedProduct);
                product.IsDemoLicense = IsDemoLicense;
                // Subscribes each row so toggling IsActive sets LicenseProductSelectionChanged;
                // the handlers are removed in OnNavigatedFrom only on the path that saves.
                product.PropertyChanged += OnLicensedProductOnPropertyChanged;
            }

            // Reread on every visit so the tail reflects the log at that moment.
            LogTail = GetLogTail();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Nothing is written unless demo mode is on and a row's IsActive has changed since the
            // last save.
            if (!IsDemoLicense || !LicenseProductSelectionChanged)
                return;

            var newProducts = new List<LicensedProduct>();
            foreach (LicenseProductViewModel product in LicensedProducts)
            {
                product.PropertyChanged -= OnLicensedProductOnPropertyChanged;
                if (product.IsActive)
                    newProducts.Add(product.LicensedProduct);
            }

            // Replaces the supported list with exactly the rows now active, in LicensedProducts
            // order; for example, A and C active out of A, B and C gives [A, C].
            _licenseManager.SetSupportedProducts(newProducts);
            LicenseProductSelectionChanged = false;
        }

        private async Task CheckCurrentUserAsync()
        {
            // ConfigureAwait(true) returns the result on the captured context, so the setter's
            // PropertyChanged and the commands' CanExecute refresh run there.
            var loggedIn = await _mediator.Send(new IsAdminLoggedIn()).ConfigureAwait(true);
            IsAdminLoggedIn = loggedIn;
        }

        private void OnLicensedProductOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsActive changes count; other notifications from the row are ignored.
            if (e.PropertyName == nameof(LicenseProductViewModel.IsActive))
                LicenseProductSelectionChanged = true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One selectable product row: Name comes from the product's description, IsActive marks it as
    /// supported, and IsVisible shows it when it is active or demo mode is on.
    /// </summary>
    public class LicenseProductViewModel : INotifyPropertyChanged
    {
        public LicenseProductViewModel(LicensedProduct licensedProduct)
        {
            Name = licensedProduct.GetDescription();
            LicensedProduct = licensedProduct;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        public LicensedProduct LicensedProduct { get; }

        public bool IsActive { get; set; }

        public bool IsDemoLicense { get; set; }

        /// <summary>
        /// Computed from the two flags on each read; for example, an inactive product is hidden
        /// unless IsDemoLicense is true.
        /// </summary>
        public bool IsVisible => IsActive || IsDemoLicense;
    }
}
