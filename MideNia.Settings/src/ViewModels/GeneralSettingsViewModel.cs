/*
 * Backs the general settings page and defines a small key-plus-modifier value type for its
 * shortcuts. OnSelectedAsync loads stored settings through the mediator into bindable properties.
 * It also records the values that need a restart in private fields, so each NeedsRestart check
 * compares the edited value with the loaded one. OnSelectionChangingAsync sends every property
 * back as one DTO and then applies the settings that take effect at once.
 * ChangeApplicationDataFolderAsync moves the data folder behind a progress dialog and reports
 * errors, cancelled steps or success before updating the shown path.
 */
using Privenex.Application.Requests;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using PropertyChanged;
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using IMediator = MediatR.IMediator;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;
namespace MideNia.Settings.ViewModels
{
    /// <summary>
    /// Immutable pair of a WPF key and its modifiers; equality of two values is checked field by
    /// field in ShortcutNeedsRestart.
    /// </summary>
    [ImmutableObject(true)]
    public readonly struct WpfKeyCombination
    {
        public Key WpfKey { get; }
        public ModifierKeys WpfModifiers { get; }
        public WpfKeyCombination(Key key, ModifierKeys modifiers)
        {
            WpfKey = key;
            WpfModifiers = modifiers;
        }

        /// <summary>
        /// Builds the display text: modifier text, a plus sign, then the key text. For example,
        /// Control with S gives the modifier converter's text for Control, then "+S". Any
        /// combination whose key is Key.None shows the localized None text, whatever its modifiers.
        /// </summary>
        public override string ToString()
        {
            if (WpfKey == Key.None)
            {
                return Privenex.Application.Requests.Resources.Strings.None;
            }

            var keyString = KeyConverter.ConvertToString(WpfKey);

            if (WpfModifiers != ModifierKeys.None)
            {
                return ModifierKeysConverter.ConvertToString(WpfModifiers) + "+" + keyString;
            }

            return keyString;
        }

        /// <summary>
        /// Key.None and ModifierKeys.None are both zero, so the default struct is exactly this
        /// empty combination.
        /// </summary>
        public static readonly WpfKeyCombination None = default;
        /// <summary>
        /// The converters are shared static instances so ToString does not allocate new ones on
        /// each call.
        /// </summary>
        private static readonly KeyConverter KeyConverter = new KeyConverter();
        private static readonly ModifierKeysConverter ModifierKeysConverter = new ModifierKeysConverter();
    }

    [AddINotifyPropertyChangedInterface]
    public class GeneralSettingsViewModel : IKeyboardShortcutsViewModel, ISettingsViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(GeneralSettingsViewModel));
        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IUiUpdateTimer _uiTimer;
        private readonly ILicenseManager _licenseManager;
        /// <summary>
        /// Shortcuts as loaded in OnSelectedAsync; ShortcutNeedsRestart compares the edited
        /// properties against these.
        /// </summary>
        private WpfKeyCombination _currentlyUsedStartMeasurementShortcut;
        private WpfKeyCombination _currentlyUsedStopMeasurementShortcut;
        private WpfKeyCombination _currentlyUsedDetectMarkersShortcut;
        /// <summary>
        /// Loaded values of the two rendering flags, kept apart from the bound properties so an
        /// edit can be detected.
        /// </summary>
        private bool _domainHwAcceleration;
        private bool _domainOpenGlDebugging;

        public GeneralSettingsViewModel(IMediator mediator,
            IDialogService dialogService,
            IUiUpdateTimer uiTimer,
            ILicenseManager licenseManager)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _uiTimer = uiTimer ?? throw new ArgumentNullException(nameof(uiTimer));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            // Culture code to display name. OnSelectedAsync falls back to the first entry when no
            // culture is stored.
            SupportedLanguages = new Dictionary<string, string>
            {
                { "en", "English" },
                { "de", "Deutsch" },
                { "cs", "Český" },
                { "pl", "Polski" },
                { "es", "Español" },
                { "ru", "Русский" },
                { "zh", "中文" },
                { "ja", "日本" }
            };

            // Separator value to localized label. The first entry is the fallback OnSelectedAsync
            // uses when the stored separator is null.
            SupportedDecimalSeparators = new Dictionary<string, string>
            {
                { "", Resources.Strings.DecimalSeparatorAuto },
                { ",", Resources.Strings.DecimalSeparatorComma },
                { ".", Resources.Strings.DecimalSeparatorDot }
            };

            // The command starts the async move without awaiting it; WithLogger receives the
            // logger and dialog service for the returned task.
            ChangeApplicationDataFolderCommand = new DelegateCommand(() =>
                ChangeApplicationDataFolderAsync().WithLogger(Log, _dialogService));
        }

        /// <summary>
        /// AlsoNotifyFor makes a change here also raise change events for the derived restart
        /// flags, so the restart hint in the view updates.
        /// </summary>
        [AlsoNotifyFor(nameof(ShortcutNeedsRestart), nameof(ApplicationNeedsRestart))]
        public WpfKeyCombination StartMeasurementShortcut { get; set; }

        [AlsoNotifyFor(nameof(ShortcutNeedsRestart), nameof(ApplicationNeedsRestart))]
        public WpfKeyCombination StopMeasurementShortcut { get; set; }

        [AlsoNotifyFor(nameof(ShortcutNeedsRestart), nameof(ApplicationNeedsRestart))]
        public WpfKeyCombination DetectMarkersShortcut { get; set; }

        /// <summary>
        /// True as soon as any of the three shortcuts differs from its loaded value in either the
        /// key or the modifiers.
        /// </summary>
        private bool ShortcutNeedsRestart
        {
            get
            {
                return StartMeasurementShortcut.WpfKey != _currentlyUsedStartMeasurementShortcut.WpfKey
                       || StartMeasurementShortcut.WpfModifiers != _currentlyUsedStartMeasurementShortcut.WpfModifiers
                       || StopMeasurementShortcut.WpfKey != _currentlyUsedStopMeasurementShortcut.WpfKey
                       || StopMeasurementShortcut.WpfModifiers != _currentlyUsedStopMeasurementShortcut.WpfModifiers
                       || DetectMarkersShortcut.WpfKey != _currentlyUsedDetectMarkersShortcut.WpfKey
                       || DetectMarkersShortcut.WpfModifiers != _currentlyUsedDetectMarkersShortcut.WpfModifiers;
            }
        }

        public decimal RecordingTimeCautionMin { get; set; }
        public decimal RecordingTimeCriticalMin { get; set; }
        public decimal MaxRecordingBufferMemoryMb { get; set; }
        public decimal PreTriggerRecordingDelaySeconds { get; set; }

        public bool IsBatchComputingSupportedByLicense { get; private set; }
        public decimal ComputationQueueLengthSeconds { get; set; }
        public Dictionary<string, string> SupportedLanguages { get; }

        [AlsoNotifyFor(nameof(LanguageNeedsRestart), nameof(ApplicationNeedsRestart))]
        public string SelectedLanguage { get; set; }
        public Dictionary<string, string> SupportedDecimalSeparators { get; }
        public string SelectedDecimalSeparator { get; set; }

        /// <summary>
        /// Compares the selection with the running thread's culture name. For example, selecting
        /// "de" while the thread culture name is "en" makes this true.
        /// </summary>
        private bool LanguageNeedsRestart => SelectedLanguage != Thread.CurrentThread.CurrentCulture.Name;

        private bool AccelerationNeedsRestart => HwAcceleration != _domainHwAcceleration;

        private bool OpenGlDebuggingNeedsRestart => OpenGlDebugging != _domainOpenGlDebugging;

        /// <summary>
        /// Aggregate flag the view binds to. It becomes true when any restart-only setting differs
        /// from what the running application uses.
        /// </summary>
        public bool ApplicationNeedsRestart => AccelerationNeedsRestart
                                               || OpenGlDebuggingNeedsRestart
                                               || LanguageNeedsRestart
                                               || ShortcutNeedsRestart;

        public string ApplicationDataFolder { get; set; }
        public decimal UiRefreshRateHz { get; set; }
        public bool VerboseLogging { get; set; }

        [AlsoNotifyFor(nameof(AccelerationNeedsRestart), nameof(ApplicationNeedsRestart))]
        public bool HwAcceleration { get; set; }

        [AlsoNotifyFor(nameof(OpenGlDebuggingNeedsRestart), nameof(ApplicationNeedsRestart))]
        public bool OpenGlDebugging { get; set; }

        public bool BatchUpdatesInSeriesGraph { get; set; }

        public DelegateCommand ChangeApplicationDataFolderCommand { get; }

        public string Name => Resources.Strings.General;

        /// <summary>
        /// This page is available under every license; only the batch option inside it depends on a
        /// feature check.
        /// </summary>
        public bool IsSupportedByLicense() => true;

        public async Task OnSelectedAsync()
        {
            // Read on each selection, so a license change is reflected the next time the page is
            // shown.
            IsBatchComputingSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.BatchProcessingCapability);

            var generalSettings = await _mediator.Send(new GetGeneralSettings());
            // A null or empty stored culture falls back to the first supported language.
            var selectedLanguage = string.IsNullOrEmpty(generalSettings.CultureName)
                                       ? SupportedLanguages.First().Key
                                       : generalSettings.CultureName;
            SelectedLanguage = selectedLanguage;

            // Only null triggers the fallback here; a stored empty string is kept as is.
            var selectedDecimalSeparator = generalSettings.DecimalSeparator ?? SupportedDecimalSeparators.First().Key;
            SelectedDecimalSeparator = selectedDecimalSeparator;

            // The assignment runs right to left, so the baseline field already holds the loaded
            // value when the property raises its notifications. The restart flag then reads false
            // right after loading.
            StartMeasurementShortcut =
                _currentlyUsedStartMeasurementShortcut = CreateWpfKeys(generalSettings.StartMeasurementShortcut);
            StopMeasurementShortcut =
                _currentlyUsedStopMeasurementShortcut = CreateWpfKeys(generalSettings.StopMeasurementShortcut);
            DetectMarkersShortcut =
                _currentlyUsedDetectMarkersShortcut = CreateWpfKeys(generalSettings.DetectMarkersShortcut);
            RecordingTimeCautionMin = generalSettings.CautionMin;
            RecordingTimeCriticalMin = generalSettings.CriticalMin;
            MaxRecordingBufferMemoryMb = generalSettings.MaxBufferMemoryMb;
            // The DTO stores these two as double; the bound properties use decimal for the numeric
            // editors.
            PreTriggerRecordingDelaySeconds = (decimal)generalSettings.PreTriggerRecordingDelaySeconds;
            ComputationQueueLengthSeconds = (decimal)generalSettings.ComputationQueueLengthSeconds;
            UiRefreshRateHz = generalSettings.UiRefreshRateHz;
            VerboseLogging = generalSettings.VerboseLogging;
            // The baseline is set before the property for the same reason as the shortcuts: the
            // restart check must see matching values once notified.
            _domainHwAcceleration = generalSettings.HwAcceleration;
            HwAcceleration = generalSettings.HwAcceleration;
            _domainOpenGlDebugging = generalSettings.OpenGlDebugging;
            OpenGlDebugging = generalSettings.OpenGlDebugging;
            BatchUpdatesInSeriesGraph = generalSettings.BatchUpdatesInSeriesGraph;

            var applicationDataFolder = await _mediator.Send(new GetApplicationDataFolder());
            ApplicationDataFolder = applicationDataFolder;
        }

        /// <summary>
        /// Persists the page when the user leaves it.
        /// </summary>
        public async Task OnSelectionChangingAsync()
        {
            var dto = new GeneralSettingsDto
            {
                CultureName = SelectedLanguage,
                DecimalSeparator = SelectedDecimalSeparator,
                StartMeasurementShortcut = CreateWin32Keys(StartMeasurementShortcut),
                StopMeasurementShortcut = CreateWin32Keys(StopMeasurementShortcut),
                DetectMarkersShortcut = CreateWin32Keys(DetectMarkersShortcut),
                CautionMin = (int)RecordingTimeCautionMin,
                CriticalMin = (int)RecordingTimeCriticalMin,
                MaxBufferMemoryMb = (int)MaxRecordingBufferMemoryMb,
                PreTriggerRecordingDelaySeconds = (double)PreTriggerRecordingDelaySeconds,
                ComputationQueueLengthSeconds = (double)ComputationQueueLengthSeconds,
                UiRefreshRateHz = (int)UiRefreshRateHz,
                VerboseLogging = VerboseLogging,
                HwAcceleration = HwAcceleration,
                OpenGlDebugging = OpenGlDebugging,
                BatchUpdatesInSeriesGraph = BatchUpdatesInSeriesGraph
            };
            await _mediator.Send(new SetGeneralSettings(dto));

            // Only logging verbosity and UI refresh rate are applied to the running application
            // here; language, shortcuts and rendering flags are only saved and wait for a restart.
            LoggerUtilities.SetVerboseLogging(VerboseLogging);
            _uiTimer.SetRefreshRate((double)UiRefreshRateHz);
        }

        /// <summary>
        /// Turns a stored virtual-key code into a WPF key. The modifier value is cast directly, so
        /// its bits are read as WPF ModifierKeys (Alt 1, Control 2, Shift 4, Windows 8).
        /// </summary>
        private static WpfKeyCombination CreateWpfKeys(KeyCombinationDto dto)
        {
            return new WpfKeyCombination(
                key: KeyInterop.KeyFromVirtualKey((int)dto.Win32KeyCode),
                modifiers: (ModifierKeys)(int)dto.Win32Modifiers);
        }

        /// <summary>
        /// Inverse of CreateWpfKeys, used when saving. The modifier bits are copied unchanged.
        /// </summary>
        private static KeyCombinationDto CreateWin32Keys(WpfKeyCombination kc)
        {
            return new KeyCombinationDto
            {
                Win32KeyCode = (uint)KeyInterop.VirtualKeyFromKey(kc.WpfKey),
                Win32Modifiers = (uint)kc.WpfModifiers
            };
        }

        private async Task ChangeApplicationDataFolderAsync()
        {
            var result = _dialogService.OpenDirectory(ApplicationDataFolder, true);
            // A cancelled dialog or a blank path ends the method before anything is moved or
            // changed.
            if (result.Canceled || string.IsNullOrWhiteSpace(result.DirectoryFullName)) return;

            // Starts empty so the later Any check works when the request throws before assigning.
            IEnumerable<string> cancelledMethods = new List<string>();
            Exception exception = null;
            // The same token source goes to the progress dialog and to the request. It is disposed
            // when the method returns.
            using var cts = new CancellationTokenSource();
            using (var progress = _dialogService.ShowProgressDialog(Resources.Strings.AppDataFolderMoving, isIndeterminate: true, cts))
            {
                // The exception is only captured inside the using block, so the progress dialog is
                // disposed and closed before any message is shown or the error is rethrown.
                try
                {
                    var request = new ChangeApplicationDataFolder(result.DirectoryFullName, progress);
                    cancelledMethods = await _mediator.Send(request, cts.Token);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }

            if (exception is { })
            {
                // Access errors show a dedicated message and return without updating the shown
                // folder.
                if (exception is UnauthorizedAccessException)
                {
                    await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Resources.Strings.AppDataFolderMoveAccessError);
                    return;
                }

                // Each inner exception message is listed on its own line below the general error
                // text.
                if (exception is AggregateException exceptions)
                {
                    var msg = Resources.Strings.AppDataFolderMoveError + Environment.NewLine + Environment.NewLine
                              + string.Join(Environment.NewLine, exceptions.InnerExceptions.Select(e => e.Message));
                    await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, msg);
                }
                else
                {
                    // Any other exception type leaves the method here, so the shown folder is not
                    // updated.
                    throw exception;
                }
            }
            else if (cancelledMethods.Any())
            {
                var msg = Resources.Strings.AppDataFolderMoveCancelled + Environment.NewLine + Environment.NewLine +
                          string.Join(", ", cancelledMethods);
                await _dialogService.ShowInfo(MideNia.Common.Resources.Strings.Warning, msg);
            }
            else
            {
                await _dialogService.ShowInfo(MideNia.Common.Resources.Strings.Info, Resources.Strings.AppDataFolderMoved);
            }

            // Reached after an aggregate error, a partial cancellation or full success; each of
            // these paths updates the displayed folder to the chosen one.
            ApplicationDataFolder = result.DirectoryFullName;
        }
    }
}
