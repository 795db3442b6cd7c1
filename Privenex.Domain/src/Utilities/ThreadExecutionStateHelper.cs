// ReSharper disable InconsistentNaming
namespace Privenex.Domain.Utilities
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Wraps the Win32 execution-state call that keeps the system from sleeping during recording.
    /// </summary>
    internal static class ThreadExecutionStateHelper
    {
        [Flags]
        private enum EXECUTION_STATE : uint
        {
            ES_CONTINUOUS = 0x80000000,
            ES_SYSTEM_REQUIRED = 0x00000001
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        /// <summary>
        /// One-shot reset of the idle timer; the state does not persist.
        /// </summary>
        public static void ResetSystemIdleCounter()
        {
            // kernel32 exists only on Windows; elsewhere there is no idle state to hold off.
            if (OperatingSystem.IsWindows()) SetThreadExecutionState(EXECUTION_STATE.ES_SYSTEM_REQUIRED);
        }

        /// <summary>
        /// ES_CONTINUOUS makes the request last until RestoreIdleStatesForCallingThread is called
        /// on the same thread.
        /// </summary>
        public static void DisableSystemIdleStatesForCallingThread()
        {
            // kernel32 exists only on Windows; elsewhere there is no idle state to hold off.
            if (OperatingSystem.IsWindows()) SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS | EXECUTION_STATE.ES_SYSTEM_REQUIRED);
        }

        public static void RestoreIdleStatesForCallingThread()
        {
            // kernel32 exists only on Windows; elsewhere there is no idle state to hold off.
            if (OperatingSystem.IsWindows()) SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
        }
    }
}
