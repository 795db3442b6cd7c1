using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Interop;
using Sentinel.Licensing;

namespace Privenex
{
    /// <summary>
    /// What the Shell asks of its view model: the licence checks, the start-up sequence, the
    /// shortcut keys and the state that decides how the window may close.
    /// </summary>
    public interface IShellViewModel
    {
        bool ForceClosing { get; }

        bool IsMeasurementStopped { get; }

        bool IsVideoExportRunning { get; }

        bool IsLicenseExpired();

        bool IsLicenseObsolete();

        bool AnyLicensedFeatureAvailable();

        IReadOnlyList<LicensedProduct> GetObsoleteProductList();

        Task VerifyAndRepairSettingsAsync();

        Task InitializeDevicesAsync();

        Task InitializeCameraRepositoryAsync();

        Task NavigateToStartPageAsync();

        Task<bool> ReportInitErrorsIfAnyAsync();

        Task<bool> OpenMethodFromCommandLineArgsIfAbleAsync();

        void ToggleDebuggingParametersIfNeeded(HwndTarget compositionTarget);

        void RegisterShortcutKeys(IntPtr hWnd);

        void UnRegisterShortcutKeys(IntPtr hWnd);

        void ProcessShortcutKey(int hotKeyId);
    }
}
